/*
 * Defines the exceptions the ACL code throws. Most derive from AclException, so one catch of
 * AclException covers forbidden access, bad arguments, cycles and duplicate or missing users and
 * groups. AclGroupConnectivityException derives directly from Exception, so such a catch does not
 * see it. The argument, group and user exceptions carry the failing field name, group id or user
 * id, so a caller can report which input failed without parsing the message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace CommonKit.Acl
{
    [Serializable]
    public class AclAccessForbiddenException : AclException
    {
        public AclAccessForbiddenException(string message) : base(message)
        {
        }
    }

    public class AclArgumentException : AclException
    {
        public string FieldName { get; private set; }

        public AclArgumentException(string message, string fieldName) : base(message)
        {
            FieldName = fieldName;
        }
    }

    public class AclGroupConnectivityException : Exception
    {
        public string[] GidsWithNoLinks { get; private set; }

        public AclGroupConnectivityException(IEnumerable<string> gids, string message)
            : base(message)
        {
            // ToArray copies the ids at construction, so later changes to the source sequence do
            // not show through; a null sequence makes ToArray throw ArgumentNullException.
            GidsWithNoLinks = gids.ToArray();
        }
    }

    public class AclCircularDependencyException : AclException
    {
        public AclCircularDependencyException(string message) : base(message)
        {
        }
    }

    [Serializable]
    public class AclException : Exception
    {
        public AclException()
        {
        }

        public AclException(string message) : base(message)
        {
        }

        public AclException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Serialization constructor for the [Serializable] pattern, letting the base Exception
        /// restore its state from SerializationInfo.
        /// </summary>
        protected AclException(
            SerializationInfo info,
            StreamingContext context) : base(info, context)
        {
        }
    }

    public class AclGroupAlreadyExistException : AclException
    {
        public string Gid { get; private set; }

        public AclGroupAlreadyExistException(string gid, string message) : base(message)
        {
            Gid = gid;
        }
    }

    public class AclGroupNotFoundException : AclException
    {
        public string Gid { get; private set; }

        public AclGroupNotFoundException(string gid, string message) : base(message)
        {
            Gid = gid;
        }
    }

    [Serializable]
    public class AclUserAlreadyExistException : AclException
    {
        public string Uid { get; private set; }

        public AclUserAlreadyExistException(string uid, string message) : base(message)
        {
            Uid = uid;
        }
    }

    [Serializable]
    public class AclUserNotFoundException : AclException
    {
        public string Uid { get; private set; }

        public AclUserNotFoundException(string uid, string message) : base(message)
        {
            Uid = uid;
        }
    }
}
