namespace CALVINEX.Export.Lib
{
	public partial class Const
	{
		public static string ApplicationName => "CALVINEX Export";

		public static string ApplicationVersion => typeof(Const).Assembly.GetName().Version.ToString(2);
	}
}
