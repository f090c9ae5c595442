/*
 * Wraps the native exports of KeyManagerCtrl.dll. Each call that returns data writes it into a
 * caller-supplied StringBuilder, as JSON or as plain text. GetCustomConfig and
 * GetDetailCertificate size their own buffer, make the native call and deserialize the JSON with
 * Newtonsoft. The Async wrappers instead hand the caller's buffers to a pool thread through
 * Task.Run, so the caller must await the task before reading them. Set_DeviceNote_to_Request and
 * DeleteRequest run synchronously on the calling thread.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using keymanagerV2win.Properties;

namespace keymanagerV2win
{
    /// <summary>
    /// Calls to the enrollment server and the certificate stores through KeyManagerCtrl.dll. The
    /// calls that reach the server run on Task.Run so that the window stays responsive. Every
    /// StringBuilder passed in must be made by GetStringLength for its key.
    /// </summary>
    public class Connection
    {
        /// <summary>
        /// Returns the buffer size the native side needs for the text named by a StringKey key;
        /// every StringBuilder below is sized from it.
        /// </summary>
        [DllImport("KeyManagerCtrl.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int64 getStringLength(string tc_pszKey);

        [DllImport("KeyManagerCtrl.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void getCustomConfig(StringBuilder tc_pszCustomConfig);

        [DllImport("KeyManagerCtrl.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void getCertificateDetail(string tc_pszCertificateID, string tc_pszStore, StringBuilder tc_pszCertificateDetail);

        [DllImport("KeyManagerCtrl.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool startHostConnectionAndVerify(string tc_pszHost, uint tl_nPort, StringBuilder tc_pszConnectResult);

        [DllImport("KeyManagerCtrl.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool verifyAndInstallCACertificate(string tc_pszHost, uint tl_nPort, StringBuilder tc_pszInstallResult);

        [DllImport("KeyManagerCtrl.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool installCACertificate(string tc_pszHost, uint tl_nHttpPort, StringBuilder tc_pszMessage);

        [DllImport("KeyManagerCtrl.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool startUserPasswordConnection(string tc_pszHost, uint tl_nPort, string tc_pszUserID, string tc_pszPassword, bool tl_fUseLocalMachineStore, StringBuilder tc_pszLogonInfo, StringBuilder tc_pszMessage);

        [DllImport("KeyManagerCtrl.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool startApplyConnection(string tc_pszHost, uint tl_nPort, string tc_pszUserID, string tc_pszPassword, bool tl_fUseLocalMachineStore, string tc_pszMailAddress, string tc_pszReason, string tc_pszDeviceNote, string tc_pszCertificateID, StringBuilder tc_pszState, StringBuilder tc_pszMessage);

        [DllImport("KeyManagerCtrl.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void setDeviceNoteToRequest(string tc_pszDeviceNote);

        [DllImport("KeyManagerCtrl.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool startAcceptInvitation(string tc_pszLogonInfo, string tc_pszInvitationCode, StringBuilder tc_pszStatus, StringBuilder tc_pszMessage);

        [DllImport("KeyManagerCtrl.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool startGetEPSapInfo(string tc_pszHost, uint tl_nPort, StringBuilder tc_pszInfo, StringBuilder tc_pszMessage);

        [DllImport("KeyManagerCtrl.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool startConfirmApproval(string tc_pszRequestID, string tc_pszPassword, StringBuilder tc_pszStatus, StringBuilder tc_pszMessage);

        [DllImport("KeyManagerCtrl.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool deleteRequest(string tc_pszRequestID, StringBuilder tc_pszMessage);

        [DllImport("KeyManagerCtrl.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool startWithDrawn(string tc_pszRequestID, string tc_pszPassword, StringBuilder tc_pszMessage);

        [DllImport("KeyManagerCtrl.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool startProcedurePlus(string tc_pszRequestID, string tc_pszPassword, StringBuilder tc_pszMessage);

        /// <summary>
        /// Makes a buffer with the room the native side needs for the text of a StringKey key.
        /// </summary>
        public StringBuilder GetStringLength(string key)
        {
            // The capacity comes from the native answer and the length starts at 0. P/Invoke
            // passes a StringBuilder as a buffer of its capacity and copies back what the native
            // side wrote.
            return new StringBuilder((int)getStringLength(key));
        }

        public CustomConfig GetCustomConfig()
        {
            StringBuilder customConfig = GetStringLength(StringKey.customConfig);
            getCustomConfig(customConfig);
            // The native side fills the buffer with JSON whose member names match CustomConfig,
            // and the flags come back as "yes" or "no" strings.
            return JsonConvert.DeserializeObject<CustomConfig>(customConfig.ToString());
        }

        /// <summary>
        /// type is the display text of the store, Resources.commonUser or Resources.commonComputer.
        /// </summary>
        public CertificateDetail GetDetailCertificate(string certificateID, string type)
        {
            // Any type other than the exact display text Resources.commonComputer selects the user
            // store. A raw "computer" value therefore selects the user store unless it equals that
            // text, and a null type throws NullReferenceException.
            string store = type.Equals(Resources.commonComputer) ? StringKey.strageComputer : StringKey.strageUser;
            StringBuilder certDetail = GetStringLength(StringKey.certDetail);
            getCertificateDetail(certificateID, store, certDetail);
            return JsonConvert.DeserializeObject<CertificateDetail>(certDetail.ToString());
        }

        /// <summary>
        /// connectResult receives ConnectResult JSON. The tests ignore the returned bool and read
        /// isConnected from the JSON instead.
        /// </summary>
        public Task<bool> StartHostConnectionAndVerifyAsync(string host, uint port, StringBuilder connectResult)
        {
            // The lambda captures the caller's buffer and the native call writes into it on a pool
            // thread, so reading it before the task ends sees no result.
            return Task.Run(() => startHostConnectionAndVerify(host, port, connectResult));
        }

        /// <summary>
        /// installResult receives InstallCACertificateResult JSON; a second call for the same host
        /// reports 0 installed.
        /// </summary>
        public Task<bool> VerifyAndInstallCACertificationAsync(string host, uint port, StringBuilder installResult)
        {
            return Task.Run(() => verifyAndInstallCACertificate(host, port, installResult));
        }

        /// <summary>
        /// httpPort is the CA download port from CustomConfig.HttpPort, not the enrollment port
        /// used by the other calls.
        /// </summary>
        public Task<bool> InstallCACertificationAsync(string host, uint httpPort, StringBuilder message)
        {
            return Task.Run(() => installCACertificate(host, httpPort, message));
        }

        /// <summary>
        /// On success logonInfo holds the logon text that StartAcceptInvitation takes back as a
        /// string. A wrong password returns false and fills message.
        /// </summary>
        public Task<bool> StartUserPasswordConnectionAsync(string host, uint port, string userID, string password, bool useLocalMachineStore, StringBuilder logonInfo, StringBuilder message)
        {
            return Task.Run(() => startUserPasswordConnection(host, port, userID, password, useLocalMachineStore, logonInfo, message));
        }

        /// <summary>
        /// A non-empty certificateID makes this a renewal of that certificate. If a request is
        /// already pending, it returns false, leaves State.Requested in state and names that
        /// request in message.
        /// </summary>
        public Task<bool> StartApplyConnectionAsync(string host, uint port, string userID, string password, bool useLocalMachineStore, string mailAddress, string reason, string deviceNote, string certificateID, StringBuilder state, StringBuilder message)
        {
            return Task.Run(() => startApplyConnection(host, port, userID, password, useLocalMachineStore, mailAddress, reason, deviceNote, certificateID, state, message));
        }

        /// <summary>
        /// Applies to the request just made or confirmed, so it must follow
        /// StartApplyConnectionAsync or StartConfirmApprovalAsync. The later status JSON then
        /// carries this note instead of the account's.
        /// </summary>
        public void Set_DeviceNote_to_Request(string deviceNote)
        {
            setDeviceNoteToRequest(deviceNote);
        }

        /// <summary>
        /// Returns a Task despite lacking the Async suffix. On success status holds
        /// AcceptInvitationInfo JSON.
        /// </summary>
        public Task<bool> StartAcceptInvitation(string logonInfo, string invitationCode, StringBuilder status, StringBuilder message)
        {
            return Task.Run(() => startAcceptInvitation(logonInfo, invitationCode, status, message));
        }

        public Task<bool> StartGetEPSapInfoAsync(string host, uint port, StringBuilder info, StringBuilder message)
        {
            return Task.Run(() => startGetEPSapInfo(host, port, info, message));
        }

        /// <summary>
        /// requestID prefixed with "drop:" confirms a withdrawal instead of checking the status.
        /// </summary>
        public Task<bool> StartConfirmApprovalAsync(string requestID, string password, StringBuilder status, StringBuilder message)
        {
            // status receives UserInfo JSON with the request's current state and device note.
            return Task.Run(() => startConfirmApproval(requestID, password, status, message));
        }

        /// <summary>
        /// Runs synchronously, not on Task.Run. It returns false and fills message when the ID no
        /// longer exists, for example on a second delete.
        /// </summary>
        public bool DeleteRequest(string requestID, StringBuilder message)
        {
            return deleteRequest(requestID, message);
        }

        /// <summary>
        /// An empty password is refused for an application-mode request but accepted in invitation
        /// mode; on success the request becomes State.Dropped.
        /// </summary>
        public Task<bool> StartWithDrawnAsync(string requestID, string password, StringBuilder message)
        {
            return Task.Run(() => startWithDrawn(requestID, password, message));
        }

        /// <summary>
        /// Runs the start-of-use procedure for an approved request: the certificate is issued and
        /// installed into the request's store.
        /// </summary>
        public Task<bool> StartProcedurePlusAsync(RequestInfo request, string password, StringBuilder message)
        {
            // Only request.Requestid reaches the native side. A null request throws inside the
            // lambda, so the returned task faults instead of the call throwing. A request that is
            // not approved returns false and installs nothing.
            return Task.Run(() => startProcedurePlus(request.Requestid, password, message));
        }
    }
}
