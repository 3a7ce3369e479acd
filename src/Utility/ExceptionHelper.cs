using System;

namespace Elvevik.Utility
{
	static class ExceptionHelper
	{
		/// <summary>
		/// The message of the exception and of each inner exception, one to a line.
		/// </summary>
		public static string GetFullMessage(Exception ex)
		{
			var message = ex.Message;
			for (var inner = ex.InnerException; inner != null; inner = inner.InnerException)
				message += "\n" + inner.Message;
			return message;
		}
	}
}
