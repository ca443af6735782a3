/*
 * Declares an exception that carries a message and wraps an inner exception.
 */
namespace ZennoLix.Net
{
	using System;
	
	public class HttpException : Exception
	{
		public HttpException(String message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
