namespace Waves
{
	public struct AppName
	{
		public const string Name = "Waves";
		public const string CopyrightString = "Copyright © 2015 Contoso Photonics Ltd.";
	}
}
