/*
 * Defines six exception types for configuration errors. Each has the four usual constructors
 * (parameterless, message, message with inner exception, and the protected serialization
 * constructor) and is marked [Serializable]. None of them adds state or behavior beyond Exception.
 */
using System;
using System.Runtime.Serialization;

namespace ElbeBex.UrbNet
{
    /// <summary>
    /// It carries only a message and an optional inner exception, so any record details must be
    /// written into the message text.
    /// </summary>
    [Serializable]
    public class CfgBuildRecordException : Exception
    {
        public CfgBuildRecordException() { }

        public CfgBuildRecordException(string message)
            : base(message)
        { }

        public CfgBuildRecordException(string message, Exception inner)
            : base(message, inner)
        { }

        /// <summary>
        /// The runtime's serialization calls this constructor to rebuild the exception; because the
        /// class adds no fields, passing everything to the base is enough.
        /// </summary>
        protected CfgBuildRecordException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        { }
    }

    /// <summary>
    /// Like the others, it keeps no device result code of its own; any code must be carried in the
    /// message.
    /// </summary>
    [Serializable]
    public class CfgInternalDeviceException : Exception
    {
        public CfgInternalDeviceException() { }

        public CfgInternalDeviceException(string message)
            : base(message)
        { }

        public CfgInternalDeviceException(string message, Exception inner)
            : base(message, inner)
        { }

        protected CfgInternalDeviceException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        { }
    }


    /// <summary>
    /// Holds no data on the two repositories involved, only the message and inner exception.
    /// </summary>
    [Serializable]
    public class CfgRepositoryNotEqualsException : Exception
    {
        public CfgRepositoryNotEqualsException() { }

        public CfgRepositoryNotEqualsException(string message)
            : base(message)
        { }

        public CfgRepositoryNotEqualsException(string message, Exception inner)
            : base(message, inner)
        { }

        protected CfgRepositoryNotEqualsException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        { }
    }

    /// <summary>
    /// The missing id is not stored as a field; callers must put it into the message.
    /// </summary>
    [Serializable]
    public class CfgNotExistIdException : Exception
    {
        public CfgNotExistIdException() { }

        public CfgNotExistIdException(string message)
            : base(message)
        { }

        public CfgNotExistIdException(string message, Exception inner)
            : base(message, inner)
        { }

        protected CfgNotExistIdException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        { }
    }

    /// <summary>
    /// The hash values are not kept as fields, so they are only visible in the message.
    /// </summary>
    [Serializable]
    public class CfgWrongRepoHashException : Exception
    {
        public CfgWrongRepoHashException() { }

        public CfgWrongRepoHashException(string message)
            : base(message)
        { }

        public CfgWrongRepoHashException(string message, Exception inner)
            : base(message, inner)
        { }

        protected CfgWrongRepoHashException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        { }
    }


    /// <summary>
    /// Structured the same way as the other five, with no extra members.
    /// </summary>
    [Serializable]
    public class CfgWrongRepoTypeException : Exception
    {
        public CfgWrongRepoTypeException() { }

        public CfgWrongRepoTypeException(string message)
            : base(message)
        { }

        public CfgWrongRepoTypeException(string message, Exception inner)
            : base(message, inner)
        { }

        protected CfgWrongRepoTypeException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        { }
    }
}
