namespace IxraTia.Common
{
	/// <summary>Imported with using static by the web services helper and the settings extensions; it holds no member they use.</summary>
	public static class IxraTiaConst
	{
	}
}
