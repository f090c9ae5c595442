/*
 * Reads certificate requests from the native library as JSON and turns them into RequestInfo
 * objects, replacing the raw type "user" with Resources.commonUser and any other value with
 * Resources.commonComputer. Reads by index and by ID first ask for the text length and size the
 * StringBuilder to it. The matched lookup has no length call, so GetRequestInfo sizes its buffer
 * from the whole list. Instance creates one shared object on first use.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using Newtonsoft.Json;
using keymanagerV2win.Properties;

namespace keymanagerV2win
{
    public class RequestManager
    {
        private static RequestManager instance = null;
        [DllImport("KeyManagerCtrl.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int64 getRequestInfoCount();

        [DllImport("KeyManagerCtrl.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int64 getRequestInfoLength_byIndex(uint tl_index);

        [DllImport("KeyManagerCtrl.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void getRequestInfo_byIndex(uint tl_index, StringBuilder tc_pszCertificateInfo);

        [DllImport("KeyManagerCtrl.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void getRequestInfo(string tc_pszRequestID, StringBuilder tc_pszRequestInfo);

		[DllImport("KeyManagerCtrl.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern Int64 getRequestInfoLength(string tc_pszRequestID);

		/// <summary>
		/// Fills the buffer with the request matching the host, user and store choice; the caller
		/// must size the buffer itself.
		/// </summary>
		[DllImport("KeyManagerCtrl.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern void getRequestInfo_matched(string tc_pszHost, string tc_pszUsername, bool tl_fUseLocalMachineStore, StringBuilder tc_pszRequestInfo);
		public static RequestManager Instance()
		{
			if (instance == null)
			{
				instance = new RequestManager();
			}

			return instance;
		}

		/// <summary>
		/// Returns requests in the library's index order, with no sorting, filtering or expiry
		/// fields, unlike the certificate list.
		/// </summary>
		public List<RequestInfo> RequestItems()
		{
			int requestCount = (int)getRequestInfoCount();
			List<RequestInfo> requestList = new List<RequestInfo>();
			for (int i = 0; i < requestCount; i++)
			{
				StringBuilder sb1 = new StringBuilder((int)getRequestInfoLength_byIndex((uint)i));
                getRequestInfo_byIndex((uint)i, sb1);
				RequestInfo rqCert = JsonConvert.DeserializeObject<RequestInfo>(sb1.ToString());
				rqCert.Type = rqCert.Type.Equals("user") ? Resources.commonUser : Resources.commonComputer;
				requestList.Add(rqCert);
			}

			return requestList;
		}

		public int RequestCount()
		{
			return (int)getRequestInfoCount();
		}

		/// <summary>
		/// Deserializes whatever text the library writes for the ID, with no empty-text check like
		/// the certificate lookup has.
		/// </summary>
		public RequestInfo GetRequestInfoInTheID(string RequestID)
		{
			StringBuilder sb1 = new StringBuilder((int)getRequestInfoLength(RequestID));
			getRequestInfo(RequestID, sb1);
			RequestInfo request = JsonConvert.DeserializeObject<RequestInfo>(sb1.ToString());
			request.Type = request.Type.Equals("user") ? Resources.commonUser : Resources.commonComputer;

			return request;
		}

		public RequestInfo GetRequestInfo(string host, string userid, bool useLocalMachineStore)
		{
			// The call takes no length; the matched request is one of the list, so the longest
			// of the list fits.
			int length = 1024;
			// Starting at 1024 keeps at least that capacity when the list is empty or every entry
			// is shorter. For example, lengths 300 and 2000 give 2000. The count is fetched again
			// on each pass.
			for (uint i = 0; i < getRequestInfoCount(); i++)
			{
				length = Math.Max(length, (int)getRequestInfoLength_byIndex(i));
			}
			StringBuilder sb1 = new StringBuilder(length);

			getRequestInfo_matched(host, userid, useLocalMachineStore, sb1);
			RequestInfo request = JsonConvert.DeserializeObject<RequestInfo>(sb1.ToString());
			request.Type = request.Type.Equals("user") ? Resources.commonUser : Resources.commonComputer;

			return request;
		}
	}
}
