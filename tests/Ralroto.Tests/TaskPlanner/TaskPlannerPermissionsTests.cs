/*
 * Tests the planner's role and policy rules. They decide who may create tasks, whom a task can be
 * given to, who may reassign a task and when it may be left unassigned, and how the past-edit
 * window limits the dates of manual time entries. Every check is a static call on
 * TaskPlannerPermissions with a role code and a policy code taken from TaskPlannerCodes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ralroto.Models.TaskPlanner;
using ralroto.Services.TaskPlanner;
using Xunit;

namespace Ralroto.Tests.TaskPlanner
{
    public sealed class TaskPlannerPermissionsTests
    {
        /// <summary>
        /// One active member for each role, plus inactive user 4, who is expected never to appear
        /// among assignable members.
        /// </summary>
        private static readonly List<TaskPlannerMember> Members = new List<TaskPlannerMember>
        {
            new TaskPlannerMember { UserId = 1, Name = "Olga", Role = TaskPlannerCodes.RoleOwner, IsActive = true },
            new TaskPlannerMember { UserId = 2, Name = "Boris", Role = TaskPlannerCodes.RoleManager, IsActive = true },
            new TaskPlannerMember { UserId = 3, Name = "Anna", Role = TaskPlannerCodes.RoleMember, IsActive = true },
            new TaskPlannerMember { UserId = 4, Name = "Ivan", Role = TaskPlannerCodes.RoleMember, IsActive = false }
        };

        /// <summary>
        /// Reduces the assignable members to their ids so the assertions stay short and keep their
        /// order.
        /// </summary>
        private static int[] Assignable(int userId, string role, string policy) =>
            TaskPlannerPermissions.GetAssignableMembers(Members, userId, role, policy).Select(member => member.UserId).ToArray();

        [Fact]
        public void AssignmentPolicyDecidesWhoMayCreateAndWhoCanBeGivenTasks()
        {
            const string member = TaskPlannerCodes.RoleMember;
            const string manager = TaskPlannerCodes.RoleManager;

            // The caller comes first, followed by the other active members. Inactive user 4 is
            // left out.
            Assert.Equal(new[] { 3, 2, 1 }, Assignable(3, member, TaskPlannerCodes.PolicyEveryone));
            // Both this policy and SelfOnly leave member 3 with only themselves here, since no
            // other active plain member exists.
            Assert.Equal(new[] { 3 }, Assignable(3, member, TaskPlannerCodes.PolicyEveryoneExceptManagers));
            Assert.Equal(new[] { 3 }, Assignable(3, member, TaskPlannerCodes.PolicySelfOnly));
            // Under SelfOnly a manager still gets all active members, so the policy limits plain
            // members only.
            Assert.Equal(new[] { 3, 2, 1 }, Assignable(2, manager, TaskPlannerCodes.PolicySelfOnly));
            // Under ManagersOnly a plain member may give tasks to no one, not even themselves.
            Assert.Empty(Assignable(3, member, TaskPlannerCodes.PolicyManagersOnly));

            // Under SelfOnly a member may create tasks but may not leave them unassigned. A
            // manager may leave them unassigned.
            Assert.True(TaskPlannerPermissions.CanCreateTask(member, TaskPlannerCodes.PolicySelfOnly));
            Assert.False(TaskPlannerPermissions.CanCreateTask(member, TaskPlannerCodes.PolicyManagersOnly));
            // The owner creates tasks even under ManagersOnly.
            Assert.True(TaskPlannerPermissions.CanCreateTask(TaskPlannerCodes.RoleOwner, TaskPlannerCodes.PolicyManagersOnly));
            Assert.False(TaskPlannerPermissions.CanLeaveUnassigned(member, TaskPlannerCodes.PolicySelfOnly));
            Assert.True(TaskPlannerPermissions.CanLeaveUnassigned(manager, TaskPlannerCodes.PolicySelfOnly));
        }

        [Fact]
        public void MemberUnderSelfOnlyMayOnlyTakeFreeOrOwnTasks()
        {
            var free = new TaskPlannerTask { CanEdit = true };
            var own = new TaskPlannerTask { CanEdit = true, AssigneeUserId = 3 };
            var others = new TaskPlannerTask { CanEdit = true, AssigneeUserId = 1 };
            var locked = new TaskPlannerTask { CanEdit = false };

            // A null task, meaning one not yet created, allows choosing an assignee.
            Assert.True(TaskPlannerPermissions.CanChangeAssignee(null, 3, TaskPlannerCodes.RoleMember, TaskPlannerCodes.PolicySelfOnly));
            Assert.True(TaskPlannerPermissions.CanChangeAssignee(free, 3, TaskPlannerCodes.RoleMember, TaskPlannerCodes.PolicySelfOnly));
            Assert.True(TaskPlannerPermissions.CanChangeAssignee(own, 3, TaskPlannerCodes.RoleMember, TaskPlannerCodes.PolicySelfOnly));
            // A member under SelfOnly may not reassign a task that belongs to someone else, but a
            // manager may.
            Assert.False(TaskPlannerPermissions.CanChangeAssignee(others, 3, TaskPlannerCodes.RoleMember, TaskPlannerCodes.PolicySelfOnly));
            Assert.True(TaskPlannerPermissions.CanChangeAssignee(others, 2, TaskPlannerCodes.RoleManager, TaskPlannerCodes.PolicySelfOnly));
            // When CanEdit is false the task is locked for everyone, whatever the role or policy.
            Assert.False(TaskPlannerPermissions.CanChangeAssignee(locked, 2, TaskPlannerCodes.RoleManager, TaskPlannerCodes.PolicyEveryone));
        }

        [Fact]
        public void PastEditWindowBoundsManualEntries()
        {
            // This window applies to the current user and allows manual entries from 3 March.
            var window = new TaskPlannerPastEdit
            {
                Policy = TaskPlannerCodes.PastEditLastDays,
                AppliesToMe = true,
                ManualLogAllowedFrom = new DateTime(2026, 3, 3)
            };
            // The same limit, but it does not apply to the current user.
            var managersWindow = new TaskPlannerPastEdit { Policy = TaskPlannerCodes.PastEditLastDays, AppliesToMe = false, ManualLogAllowedFrom = new DateTime(2026, 3, 3) };

            // 18:00 on 3 March is allowed, so only the date is compared with the start of the
            // window.
            Assert.True(TaskPlannerPermissions.IsManualLogDateAllowed(window, new DateTime(2026, 3, 3, 18, 0, 0)));
            Assert.False(TaskPlannerPermissions.IsManualLogDateAllowed(window, new DateTime(2026, 3, 2)));
            // A window that does not apply to the user allows any date and yields an empty hint.
            Assert.True(TaskPlannerPermissions.IsManualLogDateAllowed(managersWindow, new DateTime(2026, 1, 1)));
            Assert.NotEqual("", TaskPlannerPermissions.GetEditWindowHint(window));
            Assert.Equal("", TaskPlannerPermissions.GetEditWindowHint(managersWindow));
        }
    }
}
