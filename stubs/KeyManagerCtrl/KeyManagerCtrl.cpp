// Stand-in for KeyManagerCtrl.dll, the native library of the KeyManager client, which is not in this
// repository. Written from the client's own calls (src/) and ../shared/KeyManagerCtrl.md, built with
// g++ into KeyManagerCtrl.dll.so so that the .NET runtime on Linux loads it for "KeyManagerCtrl.dll".
// All its state lives in the folder that KEYMANAGERCTRL_HOME names (read on each call). The enrollment
// server is the `accounts` file there; the clipboard, the mailer and the certificate dialog are files
// and log lines. It is not the real library.
#include <cstdint>
#include <cstdio>
#include <cstdlib>
#include <cstring>
#include <ctime>
#include <fstream>
#include <sstream>
#include <string>
#include <vector>
#include <ifaddrs.h>
#include <net/if.h>
#include <netinet/in.h>
#include <arpa/inet.h>
#include <sys/stat.h>
#include <unistd.h>

#define EXPORT extern "C" __attribute__((visibility("default")))

typedef std::vector<std::string> Record;
typedef std::vector<Record> Table;

// Field positions of the files.
enum { A_HOST, A_USER, A_PASSWORD, A_MODE, A_DECISION, A_CODE, A_MAIL, A_NOTETITLE, A_NOTEVALUE, A_FIELDS };
enum { C_ID, C_HOST, C_USER, C_TYPE, C_SERIAL, C_NOTBEFORE, C_EXPIRED, C_ISSUER, C_NOTIFYEXPIRED, C_NOTIFYWILL, C_DAYS, C_INREQUEST, C_FIELDS };
enum { R_ID, R_HOST, R_USER, R_TYPE, R_STATE, R_LASTUPDATE, R_MAIL, R_REASON, R_NOTE, R_CERTID, R_FIELDS };

// The request this process applied for last (setDeviceNoteToRequest).
static std::string g_lastRequest;

static std::string home()
{
    const char *h = getenv("KEYMANAGERCTRL_HOME");
    return h ? h : "";
}

static std::string path(const std::string &name)
{
    return home() + "/" + name;
}

static std::string readFile(const std::string &name)
{
    std::ifstream in(path(name), std::ios::binary);
    std::stringstream ss;
    ss << in.rdbuf();
    return ss.str();
}

static void writeFile(const std::string &name, const std::string &text, bool append = false)
{
    if (home().empty()) return;
    std::ofstream out(path(name), append ? std::ios::binary | std::ios::app : std::ios::binary | std::ios::trunc);
    out << text;
}

static std::string unescapeField(const std::string &s)
{
    std::string r;
    for (size_t i = 0; i < s.size(); i++) {
        if (s[i] == '\\' && i + 1 < s.size()) {
            char c = s[++i];
            r += c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c;
        } else {
            r += s[i];
        }
    }
    return r;
}

static std::string escapeField(const std::string &s)
{
    std::string r;
    for (char c : s) {
        if (c == '\t') r += "\\t";
        else if (c == '\n') r += "\\n";
        else if (c == '\r') r += "\\r";
        else if (c == '\\') r += "\\\\";
        else r += c;
    }
    return r;
}

static Table load(const std::string &name, size_t fields)
{
    Table table;
    std::istringstream in(readFile(name));
    std::string line;
    while (std::getline(in, line)) {
        if (!line.empty() && line.back() == '\r') line.pop_back();
        if (line.empty()) continue;
        Record rec;
        size_t start = 0, tab;
        while ((tab = line.find('\t', start)) != std::string::npos) {
            rec.push_back(unescapeField(line.substr(start, tab - start)));
            start = tab + 1;
        }
        rec.push_back(unescapeField(line.substr(start)));
        rec.resize(fields);
        table.push_back(rec);
    }
    return table;
}

static void save(const std::string &name, const Table &table)
{
    std::string text;
    for (const Record &rec : table) {
        for (size_t i = 0; i < rec.size(); i++) text += (i ? "\t" : "") + escapeField(rec[i]);
        text += "\n";
    }
    writeFile(name, text);
}

static std::string lines(const std::string &name, size_t index)
{
    std::istringstream in(readFile(name));
    std::string line;
    for (size_t i = 0; std::getline(in, line); i++) {
        if (!line.empty() && line.back() == '\r') line.pop_back();
        if (i == index) return line;
    }
    return "";
}

static std::string dateText(time_t t)
{
    char buf[32];
    struct tm lt;
    localtime_r(&t, &lt);
    strftime(buf, sizeof buf, "%Y-%m-%dT%H:%M:%S", &lt);
    return buf;
}

static std::string hostPort(const char *host, uint32_t port)
{
    return std::string(host ? host : "") + ":" + std::to_string(port);
}

static std::string hostPart(const std::string &host)
{
    return host.substr(0, host.find(':'));
}

static std::string str(const char *s)
{
    return s ? s : "";
}

// Settings: one "key<TAB>value" a line.
static std::string setting(const std::string &key, const std::string &absent)
{
    for (const Record &rec : load("settings", 2))
        if (rec[0] == key) return rec[1];
    return absent;
}

static void setSetting(const std::string &key, const std::string &value)
{
    Table table = load("settings", 2);
    for (Record &rec : table)
        if (rec[0] == key) { rec[1] = value; save("settings", table); return; }
    table.push_back({key, value});
    save("settings", table);
}

static void writeLog(uint32_t level, const std::string &message)
{
    writeFile("log", dateText(time(nullptr)) + "\t" + std::to_string(level) + "\t" + escapeField(message) + "\n", true);
}

// Room, in bytes or UTF-16 characters with the terminator, that the client makes for each key's text.
static int64_t roomOf(const std::string &key)
{
    static const struct { const char *key; int64_t room; } rooms[] = {
        {"errorMessage", 1024}, {"apidUser", 256}, {"apidComputer", 256}, {"logonInfo", 2048},
        {"customConf", 2048}, {"state", 64}, {"userMailAddress", 256}, {"macAddress", 1024},
        {"certDetail", 2048}, {"version", 64},
    };
    for (const auto &r : rooms)
        if (key == r.key) return r.room;
    return 0;
}

// Copies text into a buffer of the client's, never past the room it was made with.
static void put(char *buffer, size_t room, const std::string &text)
{
    if (!buffer || room == 0) return;
    size_t n = text.size() < room - 1 ? text.size() : room - 1;
    memcpy(buffer, text.data(), n);
    buffer[n] = '\0';
}

static void put(char *buffer, const char *key, const std::string &text)
{
    put(buffer, (size_t)roomOf(key), text);
}

// JSON object writer with the member names of the client's classes.
class Json {
    std::string body;
    Json &member(const std::string &key, const std::string &raw)
    {
        body += (body.empty() ? "\"" : ",\"") + key + "\":" + raw;
        return *this;
    }
public:
    static std::string quote(const std::string &s)
    {
        std::string r = "\"";
        for (unsigned char c : s) {
            if (c == '"' || c == '\\') { r += '\\'; r += (char)c; }
            else if (c == '\n') r += "\\n";
            else if (c == '\r') r += "\\r";
            else if (c == '\t') r += "\\t";
            else if (c < 0x20) { char u[8]; snprintf(u, sizeof u, "\\u%04x", c); r += u; }
            else r += (char)c;
        }
        return r + "\"";
    }
    Json &s(const std::string &key, const std::string &value) { return member(key, quote(value)); }
    Json &b(const std::string &key, bool value) { return member(key, value ? "true" : "false"); }
    Json &n(const std::string &key, long long value) { return member(key, std::to_string(value)); }
    Json &o(const std::string &key, const Json &value) { return member(key, value.text()); }
    std::string text() const { return "{" + body + "}"; }
};

// Reads a string member from JSON the stand-in wrote itself (the logon information).
static std::string jsonString(const std::string &json, const std::string &key)
{
    size_t at = json.find("\"" + key + "\":\"");
    if (at == std::string::npos) return "";
    std::string r;
    for (size_t i = at + key.size() + 4; i < json.size() && json[i] != '"'; i++) {
        if (json[i] == '\\' && i + 1 < json.size()) {
            char c = json[++i];
            r += c == 'n' ? '\n' : c == 't' ? '\t' : c == 'r' ? '\r' : c;
        } else {
            r += json[i];
        }
    }
    return r;
}

static const char *storeName(bool useLocalMachineStore)
{
    return useLocalMachineStore ? "computer" : "user";
}

static std::string serialText(const std::string &hex)
{
    std::string r;
    for (size_t i = 0; i < hex.size(); i += 2) r += (i ? " " : "") + hex.substr(i, 2);
    return r;
}

static std::string randomHex(size_t bytes)
{
    std::string r;
    std::ifstream in("/dev/urandom", std::ios::binary);
    for (size_t i = 0; i < bytes; i++) {
        char buf[3];
        snprintf(buf, sizeof buf, "%02X", (unsigned char)in.get());
        r += buf;
    }
    return r;
}

static std::string certificateJson(const Record &c)
{
    return Json().s("ID", c[C_ID]).s("Host", c[C_HOST]).s("UserID", c[C_USER]).s("Type", c[C_TYPE])
        .s("SerialNumberHex", c[C_SERIAL]).s("issuedDate", c[C_NOTBEFORE]).s("Expired", c[C_EXPIRED])
        .s("issuer", c[C_ISSUER]).b("ExpiredNotification", c[C_NOTIFYEXPIRED] == "1")
        .b("BeforeExpiration", c[C_NOTIFYWILL] == "1").n("DaysBeforeExpired", atoll(c[C_DAYS].c_str()))
        .b("InRequestList", c[C_INREQUEST] == "1").text();
}

static std::string requestJson(const Record &r)
{
    return Json().s("Requestid", r[R_ID]).s("Host", r[R_HOST]).s("UserID", r[R_USER]).s("Type", r[R_TYPE])
        .s("State", r[R_STATE]).s("LastUpdate", r[R_LASTUPDATE]).text();
}

static Record *find(Table &table, size_t field, const std::string &value)
{
    for (Record &rec : table)
        if (rec[field] == value) return &rec;
    return nullptr;
}

// The JSON of a record of certificates or requests (the ID is field 0 of both), or "" when absent.
static std::string recordByIndex(const char *file, size_t fields, std::string (*toJson)(const Record &), uint32_t index)
{
    Table table = load(file, fields);
    return index < table.size() ? toJson(table[index]) : "";
}

static std::string recordByID(const char *file, size_t fields, std::string (*toJson)(const Record &), const char *id)
{
    Table table = load(file, fields);
    Record *rec = find(table, 0, str(id));
    return rec ? toJson(*rec) : "";
}

// The length a get...Length call reports for that JSON: 0 for none, else the text and its terminator.
static int64_t roomFor(const std::string &json)
{
    return json.empty() ? 0 : (int64_t)json.size() + 1;
}

static void putJson(char *buffer, const std::string &json)
{
    put(buffer, json.size() + 1, json);
}

static Record *findAccount(Table &accounts, const std::string &host, const std::string &user)
{
    for (Record &a : accounts)
        if (a[A_HOST] == host && a[A_USER] == user) return &a;
    return nullptr;
}

static bool knownHost(const std::string &host)
{
    Table accounts = load("accounts", A_FIELDS);
    return find(accounts, A_HOST, host) != nullptr;
}

// Finds the account of host and user and checks the password; on failure writes why.
static bool logon(Table &accounts, Record *&account, const std::string &host, const std::string &user, const std::string &password, char *message)
{
    account = nullptr;
    if (!find(accounts, A_HOST, host)) {
        put(message, "errorMessage", "Cannot connect to the server " + host + ".");
        return false;
    }
    account = findAccount(accounts, host, user);
    if (!account) {
        put(message, "errorMessage", "The user ID " + user + " is unknown to the server " + host + ".");
        return false;
    }
    if (account->at(A_PASSWORD) != password) {
        put(message, "errorMessage", "The password is wrong.");
        account = nullptr;
        return false;
    }
    return true;
}

// The State a request gets from the administrator's decision.
static std::string decided(const Record &account)
{
    const std::string &d = account[A_DECISION];
    if (d == "auto" || d == "approved") return "approved";
    if (d == "rejected") return "rejected";
    return "requested";
}

// The ID of user's request in store at host that is still waiting for approval, or "".
static std::string pendingRequest(const std::string &host, const std::string &user, const std::string &store)
{
    for (const Record &r : load("requests", R_FIELDS))
        if (r[R_HOST] == host && r[R_USER] == user && r[R_TYPE] == store && r[R_STATE] == "requested") return r[R_ID];
    return "";
}

static std::string userInfoJson(const Record &account, const std::string &state, const std::string &user, const std::string &store)
{
    std::string host = account[A_HOST];
    return Json().s("state", state).s("serviceMode", account[A_MODE]).s("mailAddress", account[A_MAIL])
        .s("deviceNoteTitle", account[A_NOTETITLE]).s("deviceNoteValue", account[A_NOTEVALUE])
        .s("host", hostPart(host)).s("port", host.substr(host.find(':') + 1)).s("userID", user).s("store", store).text();
}

static void setInRequestList(const std::string &certificateID, bool inRequest)
{
    if (certificateID.empty()) return;
    Table certificates = load("certificates", C_FIELDS);
    Record *c = find(certificates, C_ID, certificateID);
    if (!c) return;
    (*c)[C_INREQUEST] = inRequest ? "1" : "0";
    save("certificates", certificates);
}

// Creates or refreshes the request of user in store at host; returns its ID.
static std::string applyRequest(const std::string &host, const std::string &user, const std::string &store, const std::string &state,
    const std::string &mail, const std::string &reason, const std::string &note, const std::string &certificateID)
{
    Table requests = load("requests", R_FIELDS);
    Record *r = nullptr;
    long long next = 1;
    for (Record &rec : requests) {
        if (rec[R_HOST] == host && rec[R_USER] == user && rec[R_TYPE] == store) r = &rec;
        long long id = atoll(rec[R_ID].c_str());
        if (id >= next) next = id + 1;
    }
    if (!r) {
        requests.push_back(Record(R_FIELDS));
        r = &requests.back();
        (*r)[R_ID] = std::to_string(next);
        (*r)[R_HOST] = host;
        (*r)[R_USER] = user;
        (*r)[R_TYPE] = store;
    }
    (*r)[R_STATE] = state;
    (*r)[R_LASTUPDATE] = dateText(time(nullptr));
    if (!mail.empty()) (*r)[R_MAIL] = mail;
    if (!reason.empty()) (*r)[R_REASON] = reason;
    if (!note.empty()) (*r)[R_NOTE] = note;
    if (!certificateID.empty()) (*r)[R_CERTID] = certificateID;
    std::string id = (*r)[R_ID];
    std::string renewed = (*r)[R_CERTID];
    save("requests", requests);
    setInRequestList(renewed, true);
    g_lastRequest = id;
    return id;
}

static std::string utf16ToUtf8(const uint16_t *s)
{
    std::string r;
    for (; s && *s; s++) {
        uint32_t c = *s;
        if (c >= 0xD800 && c < 0xDC00 && s[1] >= 0xDC00 && s[1] < 0xE000) c = 0x10000 + ((c - 0xD800) << 10) + (*++s - 0xDC00);
        if (c < 0x80) r += (char)c;
        else if (c < 0x800) { r += (char)(0xC0 | c >> 6); r += (char)(0x80 | (c & 0x3F)); }
        else if (c < 0x10000) { r += (char)(0xE0 | c >> 12); r += (char)(0x80 | (c >> 6 & 0x3F)); r += (char)(0x80 | (c & 0x3F)); }
        else { r += (char)(0xF0 | c >> 18); r += (char)(0x80 | (c >> 12 & 0x3F)); r += (char)(0x80 | (c >> 6 & 0x3F)); r += (char)(0x80 | (c & 0x3F)); }
    }
    return r;
}

// Writes ASCII text into a UTF-16 buffer of room characters.
static void putWide(uint16_t *buffer, size_t room, const std::string &text)
{
    if (!buffer || room == 0) return;
    size_t n = text.size() < room - 1 ? text.size() : room - 1;
    for (size_t i = 0; i < n; i++) buffer[i] = (unsigned char)text[i];
    buffer[n] = 0;
}

static std::string base64(const std::string &data)
{
    static const char *digits = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";
    std::string r;
    for (size_t i = 0; i < data.size(); i += 3) {
        uint32_t v = (unsigned char)data[i] << 16;
        if (i + 1 < data.size()) v |= (unsigned char)data[i + 1] << 8;
        if (i + 2 < data.size()) v |= (unsigned char)data[i + 2];
        r += digits[v >> 18 & 63];
        r += digits[v >> 12 & 63];
        r += i + 1 < data.size() ? digits[v >> 6 & 63] : '=';
        r += i + 2 < data.size() ? digits[v & 63] : '=';
    }
    return r;
}

static std::string urlEncode(const std::string &s)
{
    std::string r;
    for (unsigned char c : s) {
        if (isalnum(c) || c == '-' || c == '_' || c == '.' || c == '~') r += (char)c;
        else { char buf[4]; snprintf(buf, sizeof buf, "%%%02X", c); r += buf; }
    }
    return r;
}

static std::string sysText(const std::string &file)
{
    std::ifstream in(file);
    std::string line;
    std::getline(in, line);
    return line;
}

// ---- process and environment ----

EXPORT int getIntegrityLevel()
{
    return geteuid() == 0 ? 4 : 2;
}

EXPORT void init(const char *tc_pszInit)
{
    writeLog(3, "KeyManagerCtrl started, options: " + str(tc_pszInit));
}

EXPORT int isRunnableEnvironment(uint16_t *tc_pszMessage)
{
    struct stat st;
    std::string h = home();
    if (h.empty()) {
        putWide(tc_pszMessage, (size_t)roomOf("errorMessage"), "KEYMANAGERCTRL_HOME is not set.");
        return 0;
    }
    if (stat(h.c_str(), &st) != 0 || !S_ISDIR(st.st_mode) || access(h.c_str(), W_OK) != 0) {
        putWide(tc_pszMessage, (size_t)roomOf("errorMessage"), "KEYMANAGERCTRL_HOME (" + h + ") is not a writable folder.");
        return 0;
    }
    return 1;
}

EXPORT void encodeString(uint16_t *tc_pszDecoded, uint16_t *tc_pszEncoded)
{
    // The client makes the encoded buffer 4096 characters long.
    putWide(tc_pszEncoded, 4096, base64(utf16ToUtf8(tc_pszDecoded)));
}

EXPORT void addLog(uint32_t tl_level, const char *tc_pszMessage)
{
    writeLog(tl_level, str(tc_pszMessage));
}

EXPORT int64_t getStringLength(const char *tc_pszKey)
{
    return roomOf(str(tc_pszKey));
}

EXPORT int getVersion(char *tc_pszVersion)
{
    put(tc_pszVersion, "version", "1.0.0");
    return 1;
}

EXPORT void outputDiagReport()
{
    std::string report = "KeyManagerCtrl stand-in 1.0.0\n\n[settings]\n" + readFile("settings")
        + "\n[certificates]\n" + readFile("certificates") + "\n[requests]\n" + readFile("requests")
        + "\n[log]\n" + readFile("log");
    writeFile("diagReport", report);
    writeLog(3, "diagnostic report written");
}

EXPORT void getCustomConfig(char *tc_pszCustomConfig)
{
    struct stat st;
    if (stat(path("customConf").c_str(), &st) == 0) {
        put(tc_pszCustomConfig, "customConf", readFile("customConf"));
        return;
    }
    put(tc_pszCustomConfig, "customConf", Json().s("Host", "").s("HttpPort", "80").s("IsReadonlyHost", "no")
        .s("IsUsingUserStrage", "yes").s("IsUsingComputerStrage", "yes")
        .s("IsVisibilityCopyButton", "yes").s("IsVisibilityMailButton", "yes").text());
}

EXPORT void getMacAddress(char *macAddress)
{
    struct ifaddrs *list = nullptr;
    Json info;
    if (getifaddrs(&list) == 0) {
        for (struct ifaddrs *a = list; a; a = a->ifa_next) {
            if (!a->ifa_addr || a->ifa_addr->sa_family != AF_INET || (a->ifa_flags & IFF_LOOPBACK)) continue;
            char ip[INET_ADDRSTRLEN];
            inet_ntop(AF_INET, &((struct sockaddr_in *)a->ifa_addr)->sin_addr, ip, sizeof ip);
            std::string sys = std::string("/sys/class/net/") + a->ifa_name;
            std::string driver = sysText(sys + "/device/uevent");
            driver = driver.rfind("DRIVER=", 0) == 0 ? driver.substr(7) : "virtual";
            std::string type = sysText(sys + "/type") == "1" ? "Ethernet" : "ARPHRD " + sysText(sys + "/type");
            info.s("Name", a->ifa_name).s("Description", driver).s("Type", type)
                .s("MacAddress", sysText(sys + "/address")).s("IpAddress", ip);
            break;
        }
        freeifaddrs(list);
    }
    put(macAddress, "macAddress", info.text());
}

EXPORT uint8_t getNotUseProxyServerFlag()
{
    return setting("notUseProxy", "0") == "1" ? 1 : 0;
}

EXPORT void setNotUseProxyServerFlag(int tl_fNotUse)
{
    setSetting("notUseProxy", tl_fNotUse ? "1" : "0");
}

EXPORT void getSettingNotifyDefaultValue(uint8_t *tl_pfDoNotify_CertIsExpired, uint8_t *tl_pfDoNotify_CertWillExpire, int32_t *tl_pnDays_CertWillExpire)
{
    *tl_pfDoNotify_CertIsExpired = (uint8_t)atoi(setting("notifyExpired", "1").c_str());
    *tl_pfDoNotify_CertWillExpire = (uint8_t)atoi(setting("notifyWillExpire", "1").c_str());
    *tl_pnDays_CertWillExpire = (int32_t)atoi(setting("notifyDays", "30").c_str());
}

EXPORT void setSettingNotifyDefaultValue(int tl_fDoNotify_CertIsExpired, int tl_fDoNotify_CertWillExpire, int64_t tl_nDays_CertWillExpire)
{
    setSetting("notifyExpired", tl_fDoNotify_CertIsExpired ? "1" : "0");
    setSetting("notifyWillExpire", tl_fDoNotify_CertWillExpire ? "1" : "0");
    setSetting("notifyDays", std::to_string(tl_nDays_CertWillExpire));
}

// ---- APID ----

EXPORT void getAPID(char *tc_pszAPIDUser, char *tc_pszAPIDComputer)
{
    put(tc_pszAPIDUser, "apidUser", lines("apid", 0));
    put(tc_pszAPIDComputer, "apidComputer", lines("apid", 1));
}

EXPORT void getLegacyAPID(char *tc_pszAPIDUser, char *tc_pszAPIDComputer)
{
    put(tc_pszAPIDUser, "apidUser", lines("apid", 2));
    put(tc_pszAPIDComputer, "apidComputer", lines("apid", 3));
}

EXPORT void copyAPID()
{
    writeFile("clipboard", "User APID: " + lines("apid", 0) + "\nComputer APID: " + lines("apid", 1) + "\n");
    writeLog(0, "APID copied to the clipboard");
}

EXPORT void sendMailOfAPID()
{
    std::string body = "User APID: " + lines("apid", 0) + "\nComputer APID: " + lines("apid", 1) + "\n";
    writeFile("outbox", "mailto:?subject=" + urlEncode("APID") + "&body=" + urlEncode(body) + "\n", true);
    writeLog(0, "APID mail handed to the mailer");
}

// ---- certificates ----

EXPORT int64_t getCertificateInfoCount()
{
    return (int64_t)load("certificates", C_FIELDS).size();
}

EXPORT int64_t getCertificateInfoLength_byIndex(uint32_t tl_index)
{
    return roomFor(recordByIndex("certificates", C_FIELDS, certificateJson, tl_index));
}

EXPORT void getCertificateInfo_byIndex(uint32_t tl_index, char *tc_pszCertificateInfo)
{
    putJson(tc_pszCertificateInfo, recordByIndex("certificates", C_FIELDS, certificateJson, tl_index));
}

EXPORT int64_t getCertificateInfoLength(const char *tc_pszCertificateID)
{
    return roomFor(recordByID("certificates", C_FIELDS, certificateJson, tc_pszCertificateID));
}

EXPORT void getCertificateInfo(const char *tc_pszCertificateID, char *tc_pszCertificateInfo)
{
    putJson(tc_pszCertificateInfo, recordByID("certificates", C_FIELDS, certificateJson, tc_pszCertificateID));
}

EXPORT void getCertificateDetail(const char *tc_pszCertificateID, const char *tc_pszStore, char *tc_pszCertificateDetail)
{
    Table certificates = load("certificates", C_FIELDS);
    Record *c = find(certificates, C_ID, str(tc_pszCertificateID));
    Json detail;
    if (!c) {
        detail.b("isExist", false).s("message", "The certificate " + str(tc_pszCertificateID) + " is not in the key.")
            .s("SerialNumber", "").s("SerialNumberHex", "").s("NotBefore", "").s("issuer", "");
    } else {
        bool inStore = (*c)[C_TYPE] == str(tc_pszStore);
        detail.b("isExist", inStore).s("message", inStore ? "" : "The certificate is not in the " + str(tc_pszStore) + " store.")
            .s("SerialNumber", serialText((*c)[C_SERIAL])).s("SerialNumberHex", (*c)[C_SERIAL])
            .s("NotBefore", (*c)[C_NOTBEFORE]).s("issuer", (*c)[C_ISSUER]);
    }
    put(tc_pszCertificateDetail, "certDetail", detail.text());
}

EXPORT void setSettingNotifyValue(const char *tc_pszCertificateID, int tl_fDoNotify_CertIsExpired, int tl_fDoNotify_CertWillExpire, int64_t tl_nDays_CertWillExpire)
{
    Table certificates = load("certificates", C_FIELDS);
    Record *c = find(certificates, C_ID, str(tc_pszCertificateID));
    if (!c) return;
    (*c)[C_NOTIFYEXPIRED] = tl_fDoNotify_CertIsExpired ? "1" : "0";
    (*c)[C_NOTIFYWILL] = tl_fDoNotify_CertWillExpire ? "1" : "0";
    (*c)[C_DAYS] = std::to_string(tl_nDays_CertWillExpire);
    save("certificates", certificates);
}

EXPORT void deleteCertificate(const char *tc_pszCertificateID)
{
    Table certificates = load("certificates", C_FIELDS), kept;
    for (const Record &c : certificates)
        if (c[C_ID] != str(tc_pszCertificateID)) kept.push_back(c);
    save("certificates", kept);
    writeLog(0, "certificate deleted: " + str(tc_pszCertificateID));
}

EXPORT void displayCertificate(const char *tc_pszCertificateID)
{
    Table certificates = load("certificates", C_FIELDS);
    Record *c = find(certificates, C_ID, str(tc_pszCertificateID));
    if (!c) {
        writeLog(0, "certificate dialog: " + str(tc_pszCertificateID) + " is not in the key");
        return;
    }
    writeLog(0, "certificate dialog: ID " + (*c)[C_ID] + ", issued to " + (*c)[C_USER] + " by " + (*c)[C_ISSUER]
        + ", serial " + serialText((*c)[C_SERIAL]) + ", valid from " + (*c)[C_NOTBEFORE] + " to " + (*c)[C_EXPIRED]
        + ", store " + (*c)[C_TYPE]);
}

// ---- requests ----

EXPORT int64_t getRequestInfoCount()
{
    return (int64_t)load("requests", R_FIELDS).size();
}

EXPORT int64_t getRequestInfoLength_byIndex(uint32_t tl_index)
{
    return roomFor(recordByIndex("requests", R_FIELDS, requestJson, tl_index));
}

EXPORT void getRequestInfo_byIndex(uint32_t tl_index, char *tc_pszRequestInfo)
{
    putJson(tc_pszRequestInfo, recordByIndex("requests", R_FIELDS, requestJson, tl_index));
}

EXPORT int64_t getRequestInfoLength(const char *tc_pszRequestID)
{
    return roomFor(recordByID("requests", R_FIELDS, requestJson, tc_pszRequestID));
}

EXPORT void getRequestInfo(const char *tc_pszRequestID, char *tc_pszRequestInfo)
{
    putJson(tc_pszRequestInfo, recordByID("requests", R_FIELDS, requestJson, tc_pszRequestID));
}

EXPORT void getRequestInfo_matched(const char *tc_pszHost, const char *tc_pszUsername, int tl_fUseLocalMachineStore, char *tc_pszRequestInfo)
{
    std::string json;
    for (const Record &r : load("requests", R_FIELDS)) {
        if (hostPart(r[R_HOST]) == hostPart(str(tc_pszHost)) && r[R_USER] == str(tc_pszUsername) && r[R_TYPE] == storeName(tl_fUseLocalMachineStore)) {
            json = requestJson(r);
            break;
        }
    }
    // The client makes this buffer as long as the longest request of the list.
    putJson(tc_pszRequestInfo, json);
}

// ---- the enrollment server ----

EXPORT int startHostConnectionAndVerify(const char *tc_pszHost, uint32_t tl_nPort, char *tc_pszConnectResult)
{
    std::string host = hostPort(tc_pszHost, tl_nPort);
    bool connected = knownHost(host);
    bool trusted = false;
    for (const Record &t : load("trustedCA", 1))
        if (t[0] == hostPart(host)) trusted = true;
    Json result;
    result.b("isConnected", connected).s("message", connected ? "" : "Cannot connect to the server " + host + ".")
        .o("server_cert_verify", Json().b("isVerified", connected).b("isTrusted", connected && trusted));
    put(tc_pszConnectResult, "errorMessage", result.text());
    return connected;
}

// Installs the CA certificate of host's server; returns how many were newly installed.
static int installCA(const std::string &host)
{
    Table trusted = load("trustedCA", 1);
    if (find(trusted, 0, host)) return 0;
    trusted.push_back({host});
    save("trustedCA", trusted);
    writeLog(0, "CA certificate of " + host + " installed");
    return 1;
}

EXPORT int verifyAndInstallCACertificate(const char *tc_pszHost, uint32_t tl_nPort, char *tc_pszInstallResult)
{
    std::string host = hostPort(tc_pszHost, tl_nPort);
    if (!knownHost(host)) {
        put(tc_pszInstallResult, "errorMessage", Json().n("countOfInstalledCACertificate", 0)
            .s("message", "Cannot get the CA certificate of " + host + ".").text());
        return 0;
    }
    put(tc_pszInstallResult, "errorMessage", Json().n("countOfInstalledCACertificate", installCA(hostPart(host))).s("message", "").text());
    return 1;
}

EXPORT int installCACertificate(const char *tc_pszHost, uint32_t tl_nHttpPort, char *tc_pszMessage)
{
    Table accounts = load("accounts", A_FIELDS);
    for (const Record &a : accounts) {
        if (hostPart(a[A_HOST]) == str(tc_pszHost)) {
            installCA(str(tc_pszHost));
            return 1;
        }
    }
    put(tc_pszMessage, "errorMessage", "Cannot download the CA certificate from " + hostPort(tc_pszHost, tl_nHttpPort) + ".");
    return 0;
}

EXPORT int startUserPasswordConnection(const char *tc_pszHost, uint32_t tl_nPort, const char *tc_pszUserID, const char *tc_pszPassword,
    int tl_fUseLocalMachineStore, char *tc_pszLogonInfo, char *tc_pszMessage)
{
    // A URL-scheme launch adds "\tmode\tcode" after the password.
    std::string password = str(tc_pszPassword);
    password = password.substr(0, password.find('\t'));
    std::string host = hostPort(tc_pszHost, tl_nPort);
    Table accounts = load("accounts", A_FIELDS);
    Record *account;
    if (!logon(accounts, account, host, str(tc_pszUserID), password, tc_pszMessage)) return 0;

    const char *store = storeName(tl_fUseLocalMachineStore);
    std::string state = (*account)[A_DECISION] == "auto" ? "approved" : "ready";
    if (!pendingRequest(host, str(tc_pszUserID), store).empty()) state = "requested";
    put(tc_pszLogonInfo, "logonInfo", userInfoJson(*account, state, str(tc_pszUserID), store));
    return 1;
}

EXPORT int startApplyConnection(const char *tc_pszHost, uint32_t tl_nPort, const char *tc_pszUserID, const char *tc_pszPassword,
    int tl_fUseLocalMachineStore, const char *tc_pszMailAddress, const char *tc_pszReason, const char *tc_pszDeviceNote,
    const char *tc_pszCertificateID, char *tc_pszState, char *tc_pszMessage)
{
    std::string host = hostPort(tc_pszHost, tl_nPort);
    Table accounts = load("accounts", A_FIELDS);
    Record *account;
    if (!logon(accounts, account, host, str(tc_pszUserID), str(tc_pszPassword), tc_pszMessage)) return 0;

    // A request still waiting for approval is left as it is.
    std::string pending = pendingRequest(host, str(tc_pszUserID), storeName(tl_fUseLocalMachineStore));
    if (!pending.empty()) {
        put(tc_pszState, "state", "requested");
        put(tc_pszMessage, "errorMessage", "The request " + pending + " is still waiting for approval.");
        return 0;
    }
    std::string state = decided(*account);
    applyRequest(host, str(tc_pszUserID), storeName(tl_fUseLocalMachineStore), state, str(tc_pszMailAddress),
        str(tc_pszReason), str(tc_pszDeviceNote), str(tc_pszCertificateID));
    put(tc_pszState, "state", state);
    return 1;
}

EXPORT void setDeviceNoteToRequest(const char *tc_pszDeviceNote)
{
    Table requests = load("requests", R_FIELDS);
    Record *r = find(requests, R_ID, g_lastRequest);
    if (!r) return;
    (*r)[R_NOTE] = str(tc_pszDeviceNote);
    save("requests", requests);
}

EXPORT int startAcceptInvitation(const char *tc_pszLogonInfo, const char *tc_pszInvitationCode, char *tc_pszStatus, char *tc_pszMessage)
{
    std::string logonInfo = str(tc_pszLogonInfo);
    std::string host = jsonString(logonInfo, "host") + ":" + jsonString(logonInfo, "port");
    std::string user = jsonString(logonInfo, "userID");
    Table accounts = load("accounts", A_FIELDS);
    Record *account = findAccount(accounts, host, user);
    if (!account) {
        put(tc_pszMessage, "errorMessage", "The user ID " + user + " is unknown to the server " + host + ".");
        return 0;
    }
    if ((*account)[A_CODE].empty() || (*account)[A_CODE] != str(tc_pszInvitationCode)) {
        put(tc_pszMessage, "errorMessage", "The invitation code is wrong.");
        return 0;
    }
    applyRequest(host, user, jsonString(logonInfo, "store"), "approved", "", "", "", "");
    put(tc_pszStatus, "logonInfo", Json().s("deviceNoteTitle", (*account)[A_NOTETITLE]).s("deviceNoteValue", (*account)[A_NOTEVALUE]).text());
    return 1;
}

EXPORT int startGetEPSapInfo(const char *tc_pszHost, uint32_t tl_nPort, char *tc_pszInfo, char *tc_pszMessage)
{
    std::string host = hostPort(tc_pszHost, tl_nPort);
    Table accounts = load("accounts", A_FIELDS);
    Record *account = find(accounts, A_HOST, host);
    if (!account) {
        put(tc_pszMessage, "errorMessage", "Cannot connect to the server " + host + ".");
        return 0;
    }
    put(tc_pszInfo, "logonInfo", Json().s("serviceMode", (*account)[A_MODE]).text());
    return 1;
}

// Finds the request and checks the password of its account, but for a withdrawal on an invitation-mode
// account, whose page asks for none; on failure writes why.
static bool requestLogon(Table &requests, Record *&request, Table &accounts, Record *&account, const std::string &id, const std::string &password, char *message, bool drop = false)
{
    request = find(requests, R_ID, id);
    if (!request) {
        put(message, "errorMessage", "The request " + id + " is not there.");
        return false;
    }
    Record *owner = findAccount(accounts, (*request)[R_HOST], (*request)[R_USER]);
    std::string checked = drop && owner && (*owner)[A_MODE] == "invitation" ? (*owner)[A_PASSWORD] : password;
    return logon(accounts, account, (*request)[R_HOST], (*request)[R_USER], checked, message);
}

EXPORT int startConfirmApproval(const char *tc_pszRequestID, const char *tc_pszPassword, char *tc_pszStatus, char *tc_pszMessage)
{
    std::string id = str(tc_pszRequestID);
    bool drop = id.rfind("drop:", 0) == 0;
    if (drop) id = id.substr(5);
    Table requests = load("requests", R_FIELDS), accounts = load("accounts", A_FIELDS);
    Record *request, *account;
    if (!requestLogon(requests, request, accounts, account, id, str(tc_pszPassword), tc_pszMessage, drop)) return 0;

    if (!drop && (*request)[R_STATE] != "dropped") {
        std::string state = decided(*account);
        if (state != (*request)[R_STATE]) {
            (*request)[R_STATE] = state;
            (*request)[R_LASTUPDATE] = dateText(time(nullptr));
            save("requests", requests);
        }
    }
    // The request's own device note, or the account's when it has none.
    Record shown = *account;
    if (!(*request)[R_NOTE].empty()) shown[A_NOTEVALUE] = (*request)[R_NOTE];
    put(tc_pszStatus, "logonInfo", userInfoJson(shown, (*request)[R_STATE], (*request)[R_USER], (*request)[R_TYPE]));
    return 1;
}

EXPORT int deleteRequest(const char *tc_pszRequestID, char *tc_pszMessage)
{
    Table requests = load("requests", R_FIELDS), kept;
    std::string renewed;
    bool found = false;
    for (const Record &r : requests) {
        if (r[R_ID] == str(tc_pszRequestID)) { found = true; renewed = r[R_CERTID]; }
        else kept.push_back(r);
    }
    if (!found) {
        put(tc_pszMessage, "errorMessage", "The request " + str(tc_pszRequestID) + " is not there.");
        return 0;
    }
    save("requests", kept);
    setInRequestList(renewed, false);
    return 1;
}

EXPORT int startWithDrawn(const char *tc_pszRequestID, const char *tc_pszPassword, char *tc_pszMessage)
{
    Table requests = load("requests", R_FIELDS), accounts = load("accounts", A_FIELDS);
    Record *request, *account;
    if (!requestLogon(requests, request, accounts, account, str(tc_pszRequestID), str(tc_pszPassword), tc_pszMessage, true)) return 0;
    (*request)[R_STATE] = "dropped";
    (*request)[R_LASTUPDATE] = dateText(time(nullptr));
    save("requests", requests);
    return 1;
}

EXPORT int startProcedurePlus(const char *tc_pszRequestID, const char *tc_pszPassword, char *tc_pszMessage)
{
    Table requests = load("requests", R_FIELDS), accounts = load("accounts", A_FIELDS);
    Record *request, *account;
    if (!requestLogon(requests, request, accounts, account, str(tc_pszRequestID), str(tc_pszPassword), tc_pszMessage)) return 0;
    if ((*request)[R_STATE] != "approved") {
        put(tc_pszMessage, "errorMessage", "The request " + (*request)[R_ID] + " is " + (*request)[R_STATE] + ", not approved.");
        return 0;
    }

    time_t now = time(nullptr);
    struct tm lt;
    localtime_r(&now, &lt);
    lt.tm_year += 1;
    Record c(C_FIELDS);
    c[C_ID] = randomHex(20);
    c[C_HOST] = (*request)[R_HOST];
    c[C_USER] = (*request)[R_USER];
    c[C_TYPE] = (*request)[R_TYPE];
    c[C_SERIAL] = randomHex(8);
    c[C_NOTBEFORE] = dateText(now);
    c[C_EXPIRED] = dateText(mktime(&lt));
    c[C_ISSUER] = "CN=" + hostPart((*request)[R_HOST]) + " CA";
    c[C_NOTIFYEXPIRED] = setting("notifyExpired", "1");
    c[C_NOTIFYWILL] = setting("notifyWillExpire", "1");
    c[C_DAYS] = setting("notifyDays", "30");
    c[C_INREQUEST] = "0";

    Table certificates = load("certificates", C_FIELDS), kept;
    for (const Record &old : certificates)
        if ((*request)[R_CERTID].empty() || old[C_ID] != (*request)[R_CERTID]) kept.push_back(old);
    kept.push_back(c);
    save("certificates", kept);

    std::string id = (*request)[R_ID];
    Table rest;
    for (const Record &r : requests)
        if (r[R_ID] != id) rest.push_back(r);
    save("requests", rest);
    writeLog(0, "certificate " + c[C_ID] + " installed into the " + c[C_TYPE] + " store for request " + id);
    return 1;
}
