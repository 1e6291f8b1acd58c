/*
 * Holds one static, parameterless method whose body is empty, so calling it changes nothing.
 */
namespace Ralvirix.EasyModel.Services
{
	public static class FileCleanup
	{
		public static void CleanUpFtpUpload()
		{
		}
	}
}
