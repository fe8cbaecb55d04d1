namespace Syvidex.EPC
{
	/// <summary>
	/// Identfies the different schemes for formatting an EPC. These are defined in the EPC TDS version 3.0
	/// </summary>
	public enum EpcUrnFormat
	{
		/// <summary>
		/// UHF RFID Format 
		/// </summary>
		Raw=0,

		/// <summary>
		/// URN SGTIN-96 compliant format
		/// </summary>
		Tag=1,

		/// <summary>
		/// Barcode Format 
		/// </summary>
		ID=2
	}

	public enum IdentityType
	{
		None,
		
		SGTIN96 = 0x30,
		
		SSCC96 = 0x31,
		
		SGLN96 = 0x32,
		
		GRAI96 = 0x33,
		
		GIAI96 = 0x34,
		
		GID96 = 0x35
	}
}
