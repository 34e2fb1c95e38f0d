using System;
using System.Runtime.Serialization;

namespace ElbeBex.Core
{
	/// <summary>
	/// Исключение доступа пользователя
	/// </summary>
	[Serializable]
	public class UserAccessException : Exception
	{
		/// <inheritdoc />
		public UserAccessException()
		{

		}

		/// <inheritdoc />
		public UserAccessException(string message) : base(message)
		{

		}

		/// <inheritdoc />
		public UserAccessException(string message, Exception inner) : base(message, inner)
		{

		}

		/// <inheritdoc />
		protected UserAccessException(SerializationInfo info, StreamingContext context) : base(info, context)
		{

		}
	}

	/// <summary>
	/// Исключение существования
	/// </summary>
	[Serializable]
	public class AlreadyExistException : Exception
	{
		/// <inheritdoc />
		public AlreadyExistException()
		{

		}

		/// <inheritdoc />
		public AlreadyExistException(string message) : base(message)
		{

		}

		/// <inheritdoc />
		public AlreadyExistException(string message, Exception inner) : base(message, inner)
		{

		}

		/// <inheritdoc />
		protected AlreadyExistException(SerializationInfo info, StreamingContext context) : base(info, context)
		{

		}
	}

	/// <summary>
	/// Исключение несуществования
	/// </summary>
	[Serializable]
	public class NotExistException : Exception
	{
		/// <inheritdoc />
		public NotExistException()
		{

		}

		/// <inheritdoc />
		public NotExistException(string message) : base(message)
		{

		}

		/// <inheritdoc />
		public NotExistException(string message, Exception inner) : base(message, inner)
		{

		}

		/// <inheritdoc />
		protected NotExistException(SerializationInfo info, StreamingContext context) : base(info, context)
		{

		}
	}


	/// <summary>
	/// Исключение неправильного пароля пользователя
	/// </summary>
	[Serializable]
	public class IncorrectAccountPasswordException : Exception
	{
		/// <inheritdoc />
		public IncorrectAccountPasswordException()
		{

		}

		/// <inheritdoc />
		public IncorrectAccountPasswordException(string message) : base(message)
		{

		}

		/// <inheritdoc />
		public IncorrectAccountPasswordException(string message, Exception inner) : base(message, inner)
		{

		}

		/// <inheritdoc />
		protected IncorrectAccountPasswordException(SerializationInfo info, StreamingContext context) : base(info, context)
		{

		}
	}
}
