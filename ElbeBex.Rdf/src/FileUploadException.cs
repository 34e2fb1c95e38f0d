/*
 * Exception raised for file upload failures, with message and inner-exception constructors plus
 * the protected serialization constructor used when a Serializable exception is deserialized.
 */
using System;
using System.Runtime.Serialization;

namespace ElbeBex.Rdf
{
	[Serializable]
	// ReSharper disable once CheckNamespace
	public class FileUploadException : Exception 
	{
		public FileUploadException(string message) : base(message)
		{
		}

		public FileUploadException(string message, Exception inner) : base(message, inner)
		{
		}

		protected FileUploadException(
			SerializationInfo info,
			StreamingContext context) : base(info, context)
		{
		}
	}
}
