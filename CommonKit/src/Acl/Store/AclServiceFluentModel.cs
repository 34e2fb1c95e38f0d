/*
 * Request objects for creating and updating users and groups. Each has a Validate method that
 * checks its fields in a fixed order and throws AclArgumentException naming the first field that
 * fails. Update requests treat a null new value as no change and skip its check, while create
 * requests require every field. An id's emptiness is checked before its format, so an empty id
 * gets the generic field-empty message rather than the format message.
 */
using CommonKit.Acl.Resources;

namespace CommonKit.Acl.Store
{
    public class AclGroupUpdate
    {
        public AclGroupUpdate()
        {
        }

        public AclGroupUpdate(
            string gid,
            string newDisplayName)
        {
            Gid = gid;
            NewDisplayName = newDisplayName;
        }

        public string Gid { get; set; }
        public string NewDisplayName { get; set; }
        
        public void Validate()
        {
            if (StringExtensions.IsNullOrWhiteSpace(Gid))
            {
                throw new AclArgumentException(
                    string.Format(AclMessages.AclValidate_FieldEmptyError, nameof(Gid)),
                    nameof(Gid));
            }

            // A null display name skips the check; any other value must match DisplayNameRegex,
            // which a single space also satisfies.
            if (NewDisplayName != null)
            {
                if (!AclRules.DisplayNameRegex.IsMatch(NewDisplayName))
                {
                    throw new AclArgumentException(
                        AclMessages.AclGroupUpdate_Validate_DisplayName,
                        nameof(NewDisplayName));
                }
            }
        }
    }

    public class AclGroupCreate
    {
        public AclGroupCreate()
        {
        }

        public AclGroupCreate(string gid, string parentGroupId, string displayName)
        {
            Gid = gid;
            ParentGroupId = parentGroupId;
            DisplayName = displayName;
        }

        public string Gid { get; set; }
        public string ParentGroupId { get; set; }
        public string DisplayName { get; set; }

        /// <summary>
        /// Checks run in the order Gid present, DisplayName valid, Gid format. Example: Gid "1grp"
        /// with DisplayName "Ops" passes the first two checks and fails the third with the Gid
        /// message. ParentGroupId is not checked here.
        /// </summary>
        public void Validate()
        {
            if (StringExtensions.IsNullOrWhiteSpace(Gid))
            {
                throw new AclArgumentException(
                    string.Format(AclMessages.AclValidate_FieldEmptyError, nameof(Gid)),
                    nameof(Gid));
            }

            if (string.IsNullOrWhiteSpace(DisplayName) || !AclRules.DisplayNameRegex.IsMatch(DisplayName))
            {
                throw new AclArgumentException(
                    AclMessages.AclGroupCreate_Validate,
                    nameof(DisplayName));
            }
            if (string.IsNullOrWhiteSpace(Gid) || !AclRules.NameRegex.IsMatch(Gid))
            {
                throw new AclArgumentException(AclMessages.AclGroupCreate_Validate_Gid, nameof(Gid));
            }
        }
    }

    public class AclUserUpdate
    {
        public AclUserUpdate()
        {
        }

        public AclUserUpdate(
             string uid,
            string newDisplayName,
            string newPassword)
        {
            Uid = uid;
            NewDisplayName = newDisplayName;
            NewPassword = newPassword;

        }

        /// <summary>
        /// Uid must be present. NewDisplayName and NewPassword are checked only when non-null, and
        /// then must be non-blank and match their patterns. Example: NewPassword "abc12" fails for
        /// lacking an uppercase letter, while "Abc12" passes.
        /// </summary>
        public void Validate()
        {
            if (StringExtensions.IsNullOrWhiteSpace(Uid))
            {
                throw new AclArgumentException(
                    string.Format(AclMessages.AclValidate_FieldEmptyError, nameof(Uid)),
                    nameof(Uid));
            }

            // A non-null value that is empty or whitespace is rejected before the pattern is
            // tried.
            if (NewDisplayName != null)
            {
                if (string.IsNullOrWhiteSpace(NewDisplayName) || !AclRules.DisplayNameRegex.IsMatch(NewDisplayName))
                {
                    throw new AclArgumentException(
                        AclMessages.AclUserUpdate_Validate_DisplayName,
                        nameof(NewDisplayName));
                }
            }

            if (NewPassword != null)
            {
                if (string.IsNullOrWhiteSpace(NewPassword) || !AclRules.PasswordRegex.IsMatch(NewPassword))
                {
                    throw new AclArgumentException(AclMessages.AclUserUpdate_Validate_Password,
                        nameof(NewPassword));
                }
            }
        }

        public string Uid { get; set; }
        public string NewDisplayName { get; set; }
        public string NewPassword { get; set; }
    }

    public class AclUserCreate
    {
        public AclUserCreate()
        {
        }

        public AclUserCreate(string uid, string gid, string displayName, string password)
        {
            Uid = uid;
            Gid = gid;
            DisplayName = displayName;
            Password = password;
        }

        public string Uid { get; set; }
        public string Gid { get; set; }
        public string DisplayName { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// Requires Uid and Gid to be present, then checks, in order, Uid against the id format,
        /// the display name and the password; Gid is checked only for presence, not against
        /// NameRegex.
        /// </summary>
        public void Validate()
        {
            if (StringExtensions.IsNullOrWhiteSpace(Uid))
            {
                throw new AclArgumentException(
                    string.Format(AclMessages.AclValidate_FieldEmptyError, nameof(Uid)),
                    nameof(Uid));
            }

            if (StringExtensions.IsNullOrWhiteSpace(Gid))
            {
                throw new AclArgumentException(
                    string.Format(AclMessages.AclValidate_FieldEmptyError, nameof(Gid)),
                    nameof(Gid));
            }

            if (string.IsNullOrWhiteSpace(Uid) || !AclRules.NameRegex.IsMatch(Uid))
            {
                throw new AclArgumentException(AclMessages.AclUserCreate_Validate_Uid, nameof(Uid));
            }

            if (string.IsNullOrWhiteSpace(DisplayName) || !AclRules.DisplayNameRegex.IsMatch(DisplayName))
            {
                throw new AclArgumentException(AclMessages.AclUserCreate_Validate_DisplayName, nameof(DisplayName));
            }

            // Example: password "Passw0rd" passes; "password1" fails for lacking an uppercase
            // letter and throws with the Password field name.
            if (string.IsNullOrWhiteSpace(Password) || !AclRules.PasswordRegex.IsMatch(Password))
            {
                throw new AclArgumentException(AclMessages.AclUserCreate_Validate_Password, nameof(Password));
            }
        }
    }
}
