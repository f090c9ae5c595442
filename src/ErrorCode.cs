namespace keymanagerV2win
{
	/// <summary>
	/// エラーコード
	/// </summary>
	enum ErrorCode
	{
		/// <summary>
		/// サーバに接続できない
		/// </summary>
		ConnectedFailed = 12029,

		/// <summary>
		/// 署名された証明書を信頼する必要があります
		/// </summary>
		InvalidCertificate = 12045,
	}
}
