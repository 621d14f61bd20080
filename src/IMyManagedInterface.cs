/*
 * COM-visible contract, fixed by its Guid, for a registration and evaluation-period component;
 * Wrapper implements it, and Start must run before the other members, with End called after them.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace RegWrapperP
{
    [Guid("1BAC1756-EF44-4a48-B88F-D6E9CB78F923")]
    public interface IMyManagedInterface
    {
        bool IsExpired();
        bool IsRegistered();
        string RegisteredUser();
        string RegistrationStatusText();
        void SetRegisteredVersion(string v);
        string GetRegisteredVersion();
        long Confirm(long key);
        bool FirstTime();
        bool Show();
        void Start(bool bShowUI);
        bool SetIt(string m, string u, string k, string v);
        void End();

    }
}
