using System.Configuration;

/// <summary>
/// User settings: Signature is the folder that the file dialogs last used.
/// </summary>
internal sealed class PackageInfo : ApplicationSettingsBase
{
	[UserScopedSetting]
	[DefaultSettingValue("")]
	public string Signature
	{
		get
		{
			return (string)this["Signature"];
		}
		set
		{
			this["Signature"] = value;
		}
	}
}
