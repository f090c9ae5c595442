/*
 * Wraps a native certificate library, reading each certificate as JSON text into a caller-sized
 * StringBuilder and deserializing it with Json.NET. Each read uses the same two-call order: ask
 * the library for the text length, allocate a buffer with that capacity, then have the library
 * fill it. CertificateItems adds expiry flags, a localized type label and details from Connection
 * to each entry, then orders the list by the Expired text. Instance creates one shared object on
 * first use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Newtonsoft.Json;
using keymanagerV2win.Properties;

namespace keymanagerV2win
{
    public class CertificateManager
    {
		/// <summary>
		/// Shared object, created by the first Instance call and returned by every later call.
		/// </summary>
		private static CertificateManager instance = null;
        [DllImport("KeyManagerCtrl.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void init();

        [DllImport("KeyManagerCtrl.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int64 getCertificateInfoCount();

        /// <summary>
        /// Gives the text length for one index; callers pass it as the StringBuilder capacity
        /// before calling the matching fill method.
        /// </summary>
        [DllImport("KeyManagerCtrl.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int64 getCertificateInfoLength_byIndex(uint tl_index);

		[DllImport("KeyManagerCtrl.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern void getCertificateInfo_byIndex(uint tl_index, StringBuilder tc_pszCertificateInfo);


		[DllImport("KeyManagerCtrl.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int64 getCertificateInfoLength(string tc_pszCertificateID);

        [DllImport("KeyManagerCtrl.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void getCertificateInfo(string tc_pszCertificateID, StringBuilder tc_pszCertificateInfo);

		public static CertificateManager Instance()
		{
			if (instance == null)
			{
				instance = new CertificateManager();
			}

			return instance;
		}

		/// <summary>
		/// Builds the display list by index. For each entry it sets isEnabledCertificate from
		/// IsExpired and IsExpiring from the DaysBeforeExpired window. It then replaces the raw
		/// type "user" with Resources.commonUser and any other value with Resources.commonComputer,
		/// and copies the serial numbers, issue date and issuer from
		/// Connection.GetDetailCertificate.
		/// </summary>
		public List<CertificateInfo> CertificateItems()
		{
			Connection connection = new Connection();
			int certificateCount = (int)getCertificateInfoCount();
			List<CertificateInfo> certificateList = new List<CertificateInfo>();
			for (int i = 0; i < certificateCount; i++)
			{
				StringBuilder sb1 = new StringBuilder((int)getCertificateInfoLength_byIndex((uint)i));
                getCertificateInfo_byIndex((uint)i, sb1);
				CertificateInfo certificate = JsonConvert.DeserializeObject<CertificateInfo>(sb1.ToString());

				certificate.isEnabledCertificate = IsExpired(certificate.Expired);
				certificate.IsExpiring = IsExpiring(certificate);
				certificate.Type = certificate.Type.Equals("user") ? Resources.commonUser : Resources.commonComputer;

				// The type passed here is the localized label set above, not the raw value from
				// the JSON.
				CertificateDetail detail = connection.GetDetailCertificate(certificate.ID, certificate.Type);
				if (detail.isExist == false)
				{
					certificate.SerialNumber = detail.SerialNumber;
					certificate.SerialNumberHex = detail.SerialNumberHex;

					certificate.issuedDate = detail.NotBefore;

					certificate.issuer = detail.issuer;
				}
				else
				{
					certificate.SerialNumber = detail.SerialNumber;
					certificate.SerialNumberHex = detail.SerialNumberHex;

					certificate.issuedDate = detail.NotBefore;

					certificate.issuer = detail.issuer;
				}
				certificate.isExpanded = false;
				certificateList.Add(certificate);
			}

			// The sort compares the Expired strings, not parsed dates. Distinct then drops entries
			// by CertificateInfo's own equality.
			return SortExpiredCertificates(certificateList);
		}

		public int CertificateCount()
		{
			return (int)getCertificateInfoCount();
		}

		/// <summary>
		/// Counts the certificates whose InRequestList is false. The list is built only to be
		/// counted, so no type, expiry or detail fields are filled.
		/// </summary>
		public int CertificateInRequestExcludingCount()
		{
			int certificateCount = (int)getCertificateInfoCount();
			List<CertificateInfo> certificateList = new List<CertificateInfo>();
			for (int i = 0; i < certificateCount; i++)
			{
				StringBuilder sb1 = new StringBuilder((int)getCertificateInfoLength_byIndex((uint)i));
				getCertificateInfo_byIndex((uint)i, sb1);
				CertificateInfo certificate = JsonConvert.DeserializeObject<CertificateInfo>(sb1.ToString());

				if (certificate.InRequestList == false)
				{
					certificateList.Add(certificate);
				}
			}

			return certificateList.Count();
		}

		/// <summary>
		/// Returns an empty CertificateInfo rather than deserializing when the library writes no
		/// text for the ID.
		/// </summary>
		public CertificateInfo GetCertificateInfoInTheID(string CertificateID)
		{
			StringBuilder sb1 = new StringBuilder((int)getCertificateInfoLength(CertificateID));
			getCertificateInfo(CertificateID, sb1);
			string certificateInfoString = sb1.ToString();

			if (certificateInfoString.Length <= 0)
				return new CertificateInfo();

			CertificateInfo certificate = JsonConvert.DeserializeObject<CertificateInfo>(certificateInfoString);
			certificate.Type = certificate.Type.Equals("user") ? Resources.commonUser : Resources.commonComputer;
			
			return certificate;
		}

		/// <summary>
		/// Reads the entry at index count − 1. For example, with five certificates it reads index
		/// 4.
		/// </summary>
		public CertificateInfo GetNewCertificateInfo()
		{
			int certificateCount = (int)getCertificateInfoCount();
			StringBuilder sb1 = new StringBuilder((int)getCertificateInfoLength_byIndex((uint)(certificateCount - 1)));
			getCertificateInfo_byIndex((uint)(certificateCount - 1), sb1);
			CertificateInfo certificate = JsonConvert.DeserializeObject<CertificateInfo>(sb1.ToString());
			certificate.Type = certificate.Type.Equals("user") ? Resources.commonUser : Resources.commonComputer;

			return certificate;
		}

		List<CertificateInfo> SortExpiredCertificates(List<CertificateInfo> certificates)
		{
			return certificates.OrderBy(x => x.Expired).Distinct().ToList();
		}

		/// <summary>
		/// Returns "false" once the current local time is later than the parsed expiry, and "true"
		/// otherwise, including at the exact expiry instant. DateTime.Parse uses the current
		/// culture, so Expired must be in a format that culture accepts or the call throws.
		/// </summary>
		string IsExpired(string expired)
		{
			bool isEnabledCertificate = true;
			DateTime nowTime = DateTime.Now;
			DateTime expiredDate = DateTime.Parse(expired);
			if (nowTime.CompareTo(expiredDate) == 1)
			{
				isEnabledCertificate = false;
			}

			return (isEnabledCertificate == false) ? "false" : "true";
		}

		/// <summary>
		/// Returns "true" once now is past the expiry minus DaysBeforeExpired days, but only for
		/// windows of 1 to 120 days; 0 or anything above 120 gives "false". For example, an expiry
		/// at noon on day 30 with a window of 10 gives "true" from just after noon on day 20.
		/// </summary>
		string IsExpiring(CertificateInfo certificateInfo)
		{
			DateTime today = DateTime.Today;
			DateTime nowTime = DateTime.Now;
			DateTime expiredTime = DateTime.Parse(certificateInfo.Expired);
			// Copying the parts drops sub-second precision and leaves Kind unspecified before the
			// comparison.
			DateTime expiredDate = new DateTime(expiredTime.Year, expiredTime.Month, expiredTime.Day, expiredTime.Hour, expiredTime.Minute, expiredTime.Second);
			uint requestCertInDaysCount = certificateInfo.DaysBeforeExpired;
			if ((requestCertInDaysCount <= 120) && (requestCertInDaysCount > 0))
			{
				if (nowTime.CompareTo(expiredDate.AddDays(-1 * requestCertInDaysCount)) == 1)
				{
					return "true";
				}
			}

			return "false";
		}
	}
}
