/*
 * User administration contract: links groups to nodes and users in batches of id pairs, checks
 * admin login, queries users with their groups, and creates, updates and deletes users and groups
 * by long id.
 */
using Codabix.Configuration;
using System;
using System.Collections.Generic;

namespace Codabix
{
    public interface ICodabixUserService : ICodabixService
    {
        /// <summary>
        /// Delegate that checks a login password, returned by GetAdminLoginPasswordVerification.
        /// </summary>
        public delegate bool PasswordVerification(string loginPassword);

        /// <summary>
        /// Each tuple pairs a group id with a node or user id, so one call can handle many links.
        /// </summary>
        void AddNodeUserGroup(IEnumerable<(Int64 GroupId, Int64 NodeId)> values);
        void AddUserUserGroup(IEnumerable<(Int64 GroupId, Int64 UserId)> values);
        void RemoveNodeUserGroup(IEnumerable<(Int64 GroupId, Int64 NodeId)> values);
        void RemoveUserUserGroup(IEnumerable<(Int64 GroupId, Int64 UserId)> values);
        Boolean VerifyAdminLoginName(String loginName);
        PasswordVerification GetAdminLoginPasswordVerification();
        (IEnumerable<ICodabixUser> Users, IEnumerable<ICodabixUserGroup> UserGroups) GetUsers(Boolean queryOnlyAnonymousUser = false, String queryUsername = null,
            Int64? queryUserId = null, Func<ICodabixUser, Boolean> userFilter = null);
        Int64 CreateUserGroup(CodabixUserGroupStructure userGroupStructure);
        void UpdateUserGroup(Int64 id, CodabixUserGroupStructure userGroupStructure);
        void DeleteUserGroup(Int64 id);
        Int64 CreateUser(CodabixUserStructure userStructure);
        void UpdateUser(Int64 id, CodabixUserStructure userStructure);
        void DeleteUser(Int64 id);
    }
}
