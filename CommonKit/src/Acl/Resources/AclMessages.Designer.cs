// Strongly typed access to AclMessages.resx (written in the form of a StronglyTypedResourceBuilder class).
namespace CommonKit.Acl.Resources {
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class AclMessages {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal AclMessages() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("CommonKit.Acl.Resources.AclMessages", typeof(AclMessages).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        internal static string AclGroupCreate_Validate {
            get {
                return ResourceManager.GetString("AclGroupCreate_Validate", resourceCulture);
            }
        }

        internal static string AclGroupCreate_Validate_Gid {
            get {
                return ResourceManager.GetString("AclGroupCreate_Validate_Gid", resourceCulture);
            }
        }

        internal static string AclGroupUpdate_Validate_DisplayName {
            get {
                return ResourceManager.GetString("AclGroupUpdate_Validate_DisplayName", resourceCulture);
            }
        }

        internal static string AclServiceStoreBase_Init_ManyRootError {
            get {
                return ResourceManager.GetString("AclServiceStoreBase_Init_ManyRootError", resourceCulture);
            }
        }

        internal static string AclServiceStoreBase_Init_RootNotExist {
            get {
                return ResourceManager.GetString("AclServiceStoreBase_Init_RootNotExist", resourceCulture);
            }
        }

        internal static string AclService_AddUserClaim_SelfEditClaimError {
            get {
                return ResourceManager.GetString("AclService_AddUserClaim_SelfEditClaimError", resourceCulture);
            }
        }

        internal static string AclService_CheckGroupNotExist {
            get {
                return ResourceManager.GetString("AclService_CheckGroupNotExist", resourceCulture);
            }
        }

        internal static string AclService_CheckUserPasswords {
            get {
                return ResourceManager.GetString("AclService_CheckUserPasswords", resourceCulture);
            }
        }

        internal static string AclService_DeleteUser_SelfDeleteError {
            get {
                return ResourceManager.GetString("AclService_DeleteUser_SelfDeleteError", resourceCulture);
            }
        }

        internal static string AclService_MoveGroup {
            get {
                return ResourceManager.GetString("AclService_MoveGroup", resourceCulture);
            }
        }

        internal static string AclService_ValidateGroupConnectivityRecursive {
            get {
                return ResourceManager.GetString("AclService_ValidateGroupConnectivityRecursive", resourceCulture);
            }
        }

        internal static string AclService_ValidateGroupConnectivityRecursive_MaxNestingLevel {
            get {
                return ResourceManager.GetString("AclService_ValidateGroupConnectivityRecursive_MaxNestingLevel", resourceCulture);
            }
        }

        internal static string AclService_ValidateGroupConnectivity_ConnectivityError {
            get {
                return ResourceManager.GetString("AclService_ValidateGroupConnectivity_ConnectivityError", resourceCulture);
            }
        }

        internal static string AclService_ValidateGroupConnectivity_RootIsNull {
            get {
                return ResourceManager.GetString("AclService_ValidateGroupConnectivity_RootIsNull", resourceCulture);
            }
        }

        internal static string AclService_ValidateGroupConnectivity_RootNotInGroupsList {
            get {
                return ResourceManager.GetString("AclService_ValidateGroupConnectivity_RootNotInGroupsList", resourceCulture);
            }
        }

        internal static string AclService_ValidateGroupConnectivity_RootParentNotNull {
            get {
                return ResourceManager.GetString("AclService_ValidateGroupConnectivity_RootParentNotNull", resourceCulture);
            }
        }

        internal static string AclService_ValidateStoreUserParentsExist {
            get {
                return ResourceManager.GetString("AclService_ValidateStoreUserParentsExist", resourceCulture);
            }
        }

        internal static string AclService_ValidateStoreUserParentsExist_Exception {
            get {
                return ResourceManager.GetString("AclService_ValidateStoreUserParentsExist_Exception", resourceCulture);
            }
        }

        internal static string AclService_ValidateStoreUserUnique {
            get {
                return ResourceManager.GetString("AclService_ValidateStoreUserUnique", resourceCulture);
            }
        }

        internal static string AclService_ValidateStore_GroupNotExist {
            get {
                return ResourceManager.GetString("AclService_ValidateStore_GroupNotExist", resourceCulture);
            }
        }

        internal static string AclService_ValidateStore_GroupNotExistError {
            get {
                return ResourceManager.GetString("AclService_ValidateStore_GroupNotExistError", resourceCulture);
            }
        }

        internal static string AclService_ValidateStore_UniqGroup {
            get {
                return ResourceManager.GetString("AclService_ValidateStore_UniqGroup", resourceCulture);
            }
        }

        internal static string AclService_VerifyAccessToClaim {
            get {
                return ResourceManager.GetString("AclService_VerifyAccessToClaim", resourceCulture);
            }
        }

        internal static string AclService_VerifyAccessToGroup {
            get {
                return ResourceManager.GetString("AclService_VerifyAccessToGroup", resourceCulture);
            }
        }

        internal static string AclService_VerifyAdminAccess {
            get {
                return ResourceManager.GetString("AclService_VerifyAdminAccess", resourceCulture);
            }
        }

        internal static string AclService_VerifyClaimExist {
            get {
                return ResourceManager.GetString("AclService_VerifyClaimExist", resourceCulture);
            }
        }

        internal static string AclService_VerifyGroupExist {
            get {
                return ResourceManager.GetString("AclService_VerifyGroupExist", resourceCulture);
            }
        }

        internal static string AclService_VerifyNotRootGroup {
            get {
                return ResourceManager.GetString("AclService_VerifyNotRootGroup", resourceCulture);
            }
        }

        internal static string AclService_VerifyUserExist {
            get {
                return ResourceManager.GetString("AclService_VerifyUserExist", resourceCulture);
            }
        }

        internal static string AclService_VerifyUserNotExist {
            get {
                return ResourceManager.GetString("AclService_VerifyUserNotExist", resourceCulture);
            }
        }

        internal static string AclUserCreate_Validate_DisplayName {
            get {
                return ResourceManager.GetString("AclUserCreate_Validate_DisplayName", resourceCulture);
            }
        }

        internal static string AclUserCreate_Validate_Password {
            get {
                return ResourceManager.GetString("AclUserCreate_Validate_Password", resourceCulture);
            }
        }

        internal static string AclUserCreate_Validate_Uid {
            get {
                return ResourceManager.GetString("AclUserCreate_Validate_Uid", resourceCulture);
            }
        }

        internal static string AclUserUpdate_Validate_DisplayName {
            get {
                return ResourceManager.GetString("AclUserUpdate_Validate_DisplayName", resourceCulture);
            }
        }

        internal static string AclUserUpdate_Validate_Password {
            get {
                return ResourceManager.GetString("AclUserUpdate_Validate_Password", resourceCulture);
            }
        }

        internal static string AclValidate_FieldEmptyError {
            get {
                return ResourceManager.GetString("AclValidate_FieldEmptyError", resourceCulture);
            }
        }

        internal static string AdministartionPermissionGroup_Desc {
            get {
                return ResourceManager.GetString("AdministartionPermissionGroup_Desc", resourceCulture);
            }
        }

        internal static string AdministartionPermissionGroup_Title {
            get {
                return ResourceManager.GetString("AdministartionPermissionGroup_Title", resourceCulture);
            }
        }

        internal static string ManageUsersPermission_Desc {
            get {
                return ResourceManager.GetString("ManageUsersPermission_Desc", resourceCulture);
            }
        }

        internal static string ManageUsersPermission_Title {
            get {
                return ResourceManager.GetString("ManageUsersPermission_Title", resourceCulture);
            }
        }
    }
}
