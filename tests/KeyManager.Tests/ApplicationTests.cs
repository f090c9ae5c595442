/*
 * Drives Connection against seeded account and certificate data and checks the results through
 * RequestManager and CertificateManager. Each test walks one page flow: connect and install the
 * CA, log on, apply, confirm approval, start use, accept an invitation, withdraw, delete or renew.
 * Buffers come from connection.GetStringLength, often the errorMessage key even for JSON results.
 * JSON replies are read back with Json<T>. An account's decision argument fixes what the server
 * answers: "pending" leaves a request Requested, and "auto" approves it at once.
 */
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using keymanagerV2win.Properties;
using Xunit;

namespace keymanagerV2win
{
    /// <summary>
    /// The server steps of RightPage, in the order its pages make them.
    /// </summary>
    public class ApplicationTests : StandInTest
    {
        /// <summary>
        /// Makes a pending request of dan's and returns its ID.
        /// </summary>
        async Task<string> PendingRequestAsync()
        {
            // The "pending" decision keeps the request in State.Requested, which the withdraw,
            // approval and renewal tests start from.
            Write("accounts", Account("ca.test:443", "dan", "pw", "application", "pending"));
            await ApplyAsync("ca.test", 443, "dan", "pw", false);
            // Takes the first item, so the caller must start with no other request.
            return RequestManager.Instance().RequestItems()[0].Requestid;
        }

        [Fact]
        public async Task NewApplicationInApplicationMode()
        {
            Write("accounts", Account("ca.test:8443", "alice", "secret", "application", "pending", mail: "alice@mail.test"));

            StringBuilder connectResultJson = connection.GetStringLength(StringKey.errorMessage);
            await connection.StartHostConnectionAndVerifyAsync("ca.test", 8443, connectResultJson);
            ConnectResult connectResult = Json<ConnectResult>(connectResultJson);
            Assert.True(connectResult.isConnected);
            Assert.True(connectResult.server_cert_verify.isVerified);
            // The server certificate verifies, but it is not trusted until its CA certificate is
            // installed.
            Assert.False(connectResult.server_cert_verify.isTrusted);

            // Installs twice: the first call reports 1 installed CA certificate and the second
            // reports 0, so a repeat install is harmless.
            foreach (int installed in new[] { 1, 0 })
            {
                StringBuilder installResult = connection.GetStringLength(StringKey.errorMessage);
                Assert.True(await connection.VerifyAndInstallCACertificationAsync("ca.test", 8443, installResult));
                Assert.Equal(installed, Json<InstallCACertificateResult>(installResult).countOfInstalledCACertificate);
            }

            // With no request yet, logon reports State.Ready and the account's mail address.
            UserInfo userInfo = await LogonAsync("ca.test", 8443, "alice", "secret", false);
            Assert.Equal(State.Ready, userInfo.state);
            Assert.Equal(epsapInfoValue.application, userInfo.serviceMode);
            Assert.Equal("alice@mail.test", userInfo.mailAddress);

            Assert.Equal(State.Requested, await ApplyAsync("ca.test", 8443, "alice", "secret", false));
            RequestInfo request = Assert.Single(RequestManager.Instance().RequestItems());
            Assert.Equal(State.Requested, request.State);
            // false selects the user store, which the request shows as the display text
            // Resources.commonUser.
            Assert.Equal(Resources.commonUser, request.Type);
            // Host is stored joined as "host:port".
            Assert.Equal("ca.test:8443", request.Host);
        }

        [Fact]
        public async Task UnknownHostAndWrongPasswordAreRefused()
        {
            Write("accounts", Account("ca.test:443", "alice", "secret", "application", "pending"));

            StringBuilder connectResultJson = connection.GetStringLength(StringKey.errorMessage);
            // A host with no account fails, and the message names that host.
            await connection.StartHostConnectionAndVerifyAsync("other.test", 443, connectResultJson);
            ConnectResult connectResult = Json<ConnectResult>(connectResultJson);
            Assert.False(connectResult.isConnected);
            Assert.Contains("other.test", connectResult.message);

            StringBuilder message = connection.GetStringLength(StringKey.errorMessage);
            StringBuilder status = connection.GetStringLength(StringKey.logonInfo);
            Assert.False(await connection.StartUserPasswordConnectionAsync("ca.test", 443, "alice", "wrong", false, status, message));
            Assert.NotEmpty(message.ToString());
        }

        [Fact]
        public async Task AutoApprovedApplicationAndStartOfUse()
        {
            // The "auto" decision approves a request at once. Its note title "Desk" and value
            // prefix "D-" come back on logon.
            Write("accounts", Account("ca.test:443", "bob", "pw", "application", "auto", noteTitle: "Desk", noteValue: "D-"));

            UserInfo userInfo = await LogonAsync("ca.test", 443, "bob", "pw", true);
            Assert.Equal(State.Approved, userInfo.state);
            Assert.Equal("Desk", userInfo.deviceNoteTitle);
            // The empty last argument, where the renewal test passes a certificate ID, makes this
            // a new application; under "auto" it comes back approved.
            Assert.Equal(State.Approved, await ApplyAsync("ca.test", 443, "bob", "pw", true, ""));
            connection.Set_DeviceNote_to_Request("D-12");
            // The note set after applying is stored between tab characters in the request record.
            Assert.Contains("\tD-12\t", Read("requests"));

            // true selects the computer store, shown as Resources.commonComputer.
            RequestInfo request = RequestManager.Instance().GetRequestInfo("ca.test", "bob", true);
            Assert.Equal(Resources.commonComputer, request.Type);
            StringBuilder message = connection.GetStringLength(StringKey.errorMessage);
            Assert.True(await connection.StartProcedurePlusAsync(request, "pw", message), message.ToString());

            CertificateInfo certificate = Assert.Single(CertificateManager.Instance().CertificateItems());
            CertificateInfo newest = CertificateManager.Instance().GetNewCertificateInfo();
            Assert.Equal(certificate.ID, newest.ID);
            Assert.Equal(Resources.commonComputer, newest.Type);
            // A thumbprint is 40 hex characters, for a 20-byte hash.
            Assert.Equal(40, newest.ID.Length);
            CertificateDetail detail = connection.GetDetailCertificate(newest.ID, newest.Type);
            Assert.True(detail.isExist);
            Assert.Equal(detail.SerialNumberHex, certificate.SerialNumberHex);
            // SerialNumber splits byte pairs with spaces, so "01 02" without spaces equals
            // SerialNumberHex "0102".
            Assert.Equal(detail.SerialNumberHex, detail.SerialNumber.Replace(" ", ""));
            // Starting use consumes the approved request.
            Assert.Equal(0, RequestManager.Instance().RequestCount());

            // A request far longer than 1024 characters is read whole, not written past its buffer.
            string longUserID = new string('b', 4000);
            // A 4000-character user ID makes the request text exceed 1024 characters.
            Write("accounts", Account("ca.test:443", longUserID, "pw", "application", "auto"));
            await ApplyAsync("ca.test", 443, longUserID, "pw", false);
            // Reads the request back to check that its buffer was sized from the native length and
            // the ID survived uncut.
            Assert.Equal(longUserID, RequestManager.Instance().GetRequestInfo("ca.test", longUserID, false).UserID);
        }

        [Fact]
        public async Task StartOfUseNeedsAnApprovedRequest()
        {
            await PendingRequestAsync();
            RequestInfo request = RequestManager.Instance().GetRequestInfo("ca.test", "dan", false);

            StringBuilder message = connection.GetStringLength(StringKey.errorMessage);
            // Start of use for a request still Requested fails with a message and installs no
            // certificate.
            Assert.False(await connection.StartProcedurePlusAsync(request, "pw", message));
            Assert.NotEmpty(message.ToString());
            Assert.Equal(0, CertificateManager.Instance().CertificateCount());
        }

        [Fact]
        public async Task InvitationMode()
        {
            // Invitation mode with code "INV-42"; any other code must fail.
            Write("accounts", Account("ca.test:443", "erin", "pw", "invitation", "pending", "INV-42", noteTitle: "Asset tag"));

            UserInfo userInfo = await LogonAsync("ca.test", 443, "erin", "pw", false);
            Assert.Equal(epsapInfoValue.invitation, userInfo.serviceMode);
            // Keeps the logon text for both StartAcceptInvitation calls.
            string logonInfo = LogonInfo.ToString();

            StringBuilder message = connection.GetStringLength(StringKey.errorMessage);
            StringBuilder status = connection.GetStringLength(StringKey.logonInfo);
            // A wrong code is refused with a message.
            Assert.False(await connection.StartAcceptInvitation(logonInfo, "INV-41", status, message));
            Assert.NotEmpty(message.ToString());

            Assert.True(await connection.StartAcceptInvitation(logonInfo, "INV-42", status, message));
            Assert.Equal("Asset tag", Json<AcceptInvitationInfo>(status).deviceNoteTitle);
            string requestID = Assert.Single(RequestManager.Instance().RequestItems()).Requestid;
            // An accepted invitation creates a request that is already approved.
            Assert.Equal(State.Approved, RequestManager.Instance().GetRequestInfoInTheID(requestID).State);

            // The page asks for no password to withdraw in invitation mode.
            Assert.True(await connection.StartConfirmApprovalAsync("drop:" + requestID, "", status, message), message.ToString());
            Assert.True(await connection.StartWithDrawnAsync(requestID, "", message), message.ToString());
            Assert.Equal(State.Dropped, RequestManager.Instance().GetRequestInfoInTheID(requestID).State);
        }

        [Fact]
        public async Task ApprovalCheckFollowsTheDecision()
        {
            string requestID = await PendingRequestAsync();

            StringBuilder message = connection.GetStringLength(StringKey.errorMessage);
            StringBuilder status = connection.GetStringLength(StringKey.logonInfo);
            // A wrong password is refused before any status is reported.
            Assert.False(await connection.StartConfirmApprovalAsync(requestID, "wrong", status, message));
            Assert.NotEmpty(message.ToString());

            // The account's device note until the request has its own.
            Write("accounts", Account("ca.test:443", "dan", "pw", "application", "pending", noteValue: "SN-"));
            Assert.True(await connection.StartConfirmApprovalAsync(requestID, "pw", status, message));
            // With no note set on the request yet, the status carries the account's note value
            // "SN-".
            Assert.Equal("SN-", Json<UserInfo>(status).deviceNoteValue);
            connection.Set_DeviceNote_to_Request("SN-77");

            // Each account decision maps to a request state: approved to Approved, rejected to
            // Rejected and pending to Requested. The request's own note "SN-77" wins over the
            // account's "SN-" every time.
            foreach (var (decision, state) in new[] { ("approved", State.Approved), ("rejected", State.Rejected), ("pending", State.Requested) })
            {
                Write("accounts", Account("ca.test:443", "dan", "pw", "application", decision, noteValue: "SN-"));
                Assert.True(await connection.StartConfirmApprovalAsync(requestID, "pw", status, message));
                Assert.Equal(state, Json<UserInfo>(status).state);
                Assert.Equal("SN-77", Json<UserInfo>(status).deviceNoteValue);
                Assert.Equal(state, RequestManager.Instance().GetRequestInfoInTheID(requestID).State);
            }
        }

        [Fact]
        public async Task WithdrawAndDelete()
        {
            string requestID = await PendingRequestAsync();

            StringBuilder message = connection.GetStringLength(StringKey.errorMessage);
            StringBuilder status = connection.GetStringLength(StringKey.logonInfo);
            // The "drop:" prefix checks the withdrawal without changing the state, which stays
            // Requested.
            Assert.True(await connection.StartConfirmApprovalAsync("drop:" + requestID, "pw", status, message));
            Assert.Equal(State.Requested, Json<UserInfo>(status).state);
            // In application mode an empty password cannot withdraw.
            Assert.False(await connection.StartWithDrawnAsync(requestID, "", message));
            Assert.True(await connection.StartWithDrawnAsync(requestID, "pw", message));
            Assert.Equal(State.Dropped, RequestManager.Instance().GetRequestInfoInTheID(requestID).State);
            // A dropped request no longer blocks a new application, which comes back Requested.
            Assert.Equal(State.Requested, await ApplyAsync("ca.test", 443, "dan", "pw", false));

            Assert.True(connection.DeleteRequest(requestID, message));
            Assert.Equal(0, RequestManager.Instance().RequestCount());
            // Deleting the same ID again fails and fills the message.
            Assert.False(connection.DeleteRequest(requestID, message));
            Assert.NotEmpty(message.ToString());
        }

        [Fact]
        public async Task RenewalWhileARequestIsPendingChangesNothing()
        {
            string requestID = await PendingRequestAsync();
            string certificateID = new string('D', 40);
            // The certificate expires in 10 days with a 30-day notice period, so it is due for
            // renewal.
            Write("certificates", Certificate(certificateID, "ca.test:443", "dan", "user", "0102", System.DateTime.Now.AddDays(10), 30));
            // The pending request makes logon report Requested.
            Assert.Equal(State.Requested, (await LogonAsync("ca.test", 443, "dan", "pw", false)).state);

            StringBuilder message = connection.GetStringLength(StringKey.errorMessage);
            StringBuilder state = connection.GetStringLength(StringKey.state);
            // A renewal while another request is pending is refused.
            Assert.False(await connection.StartApplyConnectionAsync("ca.test", 443, "dan", "pw", false, "", "", "", certificateID, state, message));
            Assert.Equal(State.Requested, state.ToString());
            // The message names the blocking request's ID followed by a space.
            Assert.Contains("request " + requestID + " ", message.ToString());
            // A refused renewal does not flag the certificate as in a request.
            Assert.False(CertificateManager.Instance().CertificateItems()[0].InRequestList);
            Assert.Equal(1, RequestManager.Instance().RequestCount());
        }

        [Fact]
        public async Task RenewalReplacesTheCertificate()
        {
            string oldID = new string('A', 40);
            Write("accounts", Account("ca.test:443", "carol", "pw", "application", "auto"));
            Write("certificates", Certificate(oldID, "ca.test:443", "carol", "user", "0102", System.DateTime.Now.AddDays(10), 30));
            // Counts the certificates without a pending renewal: 1 before applying, 0 while the
            // renewal is pending, 1 again after it completes.
            Assert.Equal(1, CertificateManager.Instance().CertificateInRequestExcludingCount());
            CertificateInfo old = CertificateManager.Instance().CertificateItems()[0];
            Assert.True(connection.GetDetailCertificate(old.ID, old.Type).isExist);

            Assert.Equal(State.Approved, (await LogonAsync("ca.test", 443, "carol", "pw", false)).state);
            // Passing old.ID makes this a renewal, which flags that certificate InRequestList.
            await ApplyAsync("ca.test", 443, "carol", "pw", false, old.ID);
            Assert.Equal(0, CertificateManager.Instance().CertificateInRequestExcludingCount());
            Assert.True(CertificateManager.Instance().CertificateItems()[0].InRequestList);

            RequestInfo request = RequestManager.Instance().GetRequestInfo("ca.test", "carol", false);
            StringBuilder message = connection.GetStringLength(StringKey.errorMessage);
            Assert.True(await connection.StartProcedurePlusAsync(request, "pw", message), message.ToString());
            CertificateInfo renewed = Assert.Single(CertificateManager.Instance().CertificateItems());
            // Start of use installs a certificate with a new thumbprint in place of the old one,
            // leaving exactly one.
            Assert.NotEqual(oldID, renewed.ID);
            Assert.False(renewed.InRequestList);
            Assert.Equal(1, CertificateManager.Instance().CertificateInRequestExcludingCount());
        }
    }
}
