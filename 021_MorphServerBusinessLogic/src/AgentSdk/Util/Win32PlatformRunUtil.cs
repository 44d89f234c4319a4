/*
 * Grants a named Windows account an allow rule on the current process's window station and the
 * current thread's desktop. GrantAccessToWindowStationAndDesktop fetches both raw handles from
 * user32. GrantAccess then wraps each handle in a non-owning SafeHandle and reads its existing
 * access list through a minimal NativeObjectSecurity subclass. It adds one allow entry and writes
 * the list back.
 */
using System;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Morph.Server.BusinessLogic.AgentSdk.Util
{
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]

    public static class Win32PlatformRunUtil
    {
        [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr GetProcessWindowStation();

        [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr GetThreadDesktop(int dwThreadId);

        [System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError = true)]
        private static extern int GetCurrentThreadId();


        /// <summary>
        /// An empty or null domainName yields an unqualified account name, which the system
        /// resolves on its own.
        /// </summary>
        public static void GrantAccessToWindowStationAndDesktop(string domainName, string username)
        {
            //  используемые константы
            int WINSTA_ALL_ACCESS = 0x000F037F;
            int DESKTOP_ALL_ACCESS = 0x000F01FF;

            //  получим сначала дескриптор 
            IntPtr station = GetProcessWindowStation();
            GrantAccess(domainName, username, station, WINSTA_ALL_ACCESS);

            // This uses the desktop of the calling thread, so the result depends on which thread
            // runs this method.
            IntPtr desktop = GetThreadDesktop(GetCurrentThreadId());
            GrantAccess(domainName, username, desktop, DESKTOP_ALL_ACCESS);
        }

        /// <summary>
        /// Passing false for ownsHandle and returning true from ReleaseHandle means disposing the
        /// wrapper never closes the handle. Because IsInvalid is always false, any handle value is
        /// accepted, including zero.
        /// </summary>
        private class NoopSafeHandle : System.Runtime.InteropServices.SafeHandle
        {
            public NoopSafeHandle(IntPtr handle) : base(handle, false) { }
            public override bool IsInvalid
            {
                get { return false; }
            }
            protected override bool ReleaseHandle()
            {
                return true;
            }
        }

        /// <summary>
        /// Exposes the protected Persist and AddAccessRule. The rule factories throw because
        /// callers only add prebuilt rules and never ask the base class to construct them.
        /// </summary>
        private class GenericSecurity : NativeObjectSecurity
        {
            public GenericSecurity(bool isContainer, ResourceType resType, System.Runtime.InteropServices.SafeHandle objectHandle, AccessControlSections sectionsRequested) : base(isContainer, resType, objectHandle, sectionsRequested)
            {
            }

            public override Type AccessRightType
            {
                get
                {
                    throw new NotSupportedException();
                }
            }
            public override AccessRule AccessRuleFactory(IdentityReference identityReference, int accessMask, bool isInherited, InheritanceFlags inheritanceFlags, PropagationFlags propagationFlags, AccessControlType type)
            {
                throw new NotSupportedException();
            }
            public override Type AccessRuleType
            {
                get
                {
                    return typeof(AccessRule);
                }
            }
            public override AuditRule AuditRuleFactory(IdentityReference identityReference, int accessMask, bool isInherited, InheritanceFlags inheritanceFlags, PropagationFlags propagationFlags, AuditFlags flags)
            {
                throw new NotSupportedException();
            }
            public override Type AuditRuleType
            {
                get
                {
                    return typeof(AuditRule);
                }
            }

            public void Persist(System.Runtime.InteropServices.SafeHandle handle, AccessControlSections includeSections)
            {
                base.Persist(handle, includeSections);
            }

            public void AddAccessRule(AccessRule rule)
            {
                base.AddAccessRule(rule);
            }
        }

        /// <summary>
        /// Carries a raw integer access mask with no inheritance, since window objects here are
        /// treated as non-containers.
        /// </summary>
        private class GenericAccessRule : AccessRule
        {
            public GenericAccessRule(IdentityReference identity, int accessMask, AccessControlType type) :
                base(identity, accessMask, false, InheritanceFlags.None, PropagationFlags.None, type)
            { }
        }


        /// <summary>
        /// Constructing the security object with AccessControlSections.Access reads the handle's
        /// current access list first. As a result, the new entry is merged with the existing
        /// entries instead of replacing them.
        /// </summary>
        private static void GrantAccess(string domainName, string username, IntPtr handle, int accessMask)
        {
            System.Runtime.InteropServices.SafeHandle safeHandle = new NoopSafeHandle(handle);

            GenericSecurity security = new GenericSecurity(
                false,
                ResourceType.WindowObject,
                safeHandle,
                AccessControlSections.Access
            );

            security.AddAccessRule(new GenericAccessRule(string.IsNullOrEmpty(domainName) ? new NTAccount(username) : new NTAccount(domainName, username), accessMask, AccessControlType.Allow));

            // Without Persist the added rule would exist only in memory; this call writes just the
            // access list back to the object.
            security.Persist(safeHandle, AccessControlSections.Access);
        }
    }
}
