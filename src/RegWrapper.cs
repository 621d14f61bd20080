/*
 * Registers the assembly for COM during setup and exposes a wrapper around a shareware
 * registration object to COM callers. Start saves the thread culture, switches to an English
 * culture, configures and checks the evaluation on r, and on some starts of a registered copy
 * fetches a list from a server, caches it under the roaming application data folder and throws if
 * the registered user name appears in it. The query members read from r, so they need Start first,
 * and End restores the saved culture. GetServerString does all HTTP work for Start and SetIt, and
 * rot7f turns stored byte arrays into the URLs they request.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Configuration.Install;
using Microsoft.Win32;

namespace RegWrapperP
{
    [Guid("53509534-379E-4c4c-8BFA-735244AE183E"), System.ComponentModel.RunInstaller(true)]
    public class RegInstaller : Installer
    {
        // Name for Setup Information
        private const string cstrName = "CCDIS/p Setup";
        // Description
        private const string cstrDescription = "CCDIS/p";

        /// <summary>
        /// Calls the base installer, then registers assemblies with SetCodeBase so COM can locate
        /// the file by its path; any failed registration throws InstallException and stops setup.
        /// </summary>
        public override void Install(System.Collections.IDictionary stateSaver)
        {
            base.Install(stateSaver);

            System.Runtime.InteropServices.RegistrationServices  rs = new RegistrationServices();

            if (!rs.RegisterAssembly(GetType().Assembly,
                    System.Runtime.InteropServices.AssemblyRegistrationFlags.SetCodeBase))
            {
                throw new System.Configuration.Install.InstallException("Failed To Register COM Interop");
            }

            if (!rs.RegisterAssembly(typeof(Wrapper).Assembly,
                    System.Runtime.InteropServices.AssemblyRegistrationFlags.SetCodeBase))
            {
                throw new System.Configuration.Install.InstallException("Failed To Register Hardware Layer for COM Interop");
            }


            if (!rs.RegisterAssembly(GetType().Assembly,
                    System.Runtime.InteropServices.AssemblyRegistrationFlags.SetCodeBase))
            {
                throw new System.Configuration.Install.InstallException("Failed To Register COM Interop");
            }

        }

        /// <summary>
        /// Removes the COM registration made by Install; a failure raises InstallException, which
        /// the catch passes on to the caller.
        /// </summary>
        public override void Uninstall(System.Collections.IDictionary savedState)
        {
                        try
            {
                base.Uninstall(savedState);

                System.Runtime.InteropServices.RegistrationServices rs = new RegistrationServices();

                if (!rs.UnregisterAssembly(GetType().Assembly))
                {
                    throw new System.Configuration.Install.InstallException("Failed To Unregister for COM");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }
    }
    /// <summary>
    /// Each instance holds its own registration object and saved culture, so Start and End have to
    /// be called on the same instance.
    /// </summary>
    [Guid("9D807637-E1C0-4162-B7AD-63094E44EE08")]
    public class Wrapper:IMyManagedInterface
    {
        /// <summary>
        /// Reports whether the machine has an internet connection; GetServerString uses it to skip
        /// the request when offline.
        /// </summary>
        [System.Runtime.InteropServices.DllImportAttribute("wininet.dll")]
        private extern static bool InternetGetConnectedState(out int Description, int ReservedValue);

        const string CCDISP = "{9A5EF40C-3B66-4aca-8CE1-66930D8C5747}";

        private SyD.Shareware.Registration  r;
        /// <summary>
        /// Culture saved by Start; it stays null until Start runs, and in that case End leaves the
        /// thread culture as it is.
        /// </summary>
        private object currentCulture = null;

        public void Start(bool bShowUI)
        {
            // The clone is kept so End can put the caller's culture back after the registration
            // work runs under the English culture.
            currentCulture = System.Threading.Thread.CurrentThread.CurrentCulture.Clone();
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.CreateSpecificCulture("En");
            r = new SyD.Shareware.Registration("{REGISTRATION-KEY-PLACEHOLDER}",
                                    "ShareIt", CCDISP, "CCDIS/p Plugin");
            r.AllowUseBeyondEvaluation = false;
            r.EvalDays = 30;
            r.EvaluationType = SyD.Shareware.EvaluationMode.Constant;
            r.RegisterClicked += new SyD.Shareware.Registration.RegisterEventHandler(r_RegisterClicked);
            r.BeforeDisplayRegistrationReminder += new System.ComponentModel.CancelEventHandler(r_BeforeDisplayRegistrationReminder);
            r.SoftNagPeriod = 1;
            r.UseSoftNag = true;
            r.HardNagDays = 15;
            r.AllowUseBeyondEvaluation = true;
            // Check runs after all the settings above, so it applies the 30-day constant
            // evaluation and the nag periods set here.
            r.Check();

            if (r.RegisteredUser != null && r.RegisteredUser != "Unregistered")
            {
                // The server check runs when the low three bits of the tick count are zero, about
                // one start in eight, or on first use.
                if (((System.Environment.TickCount & 7) == 0) || r.IsFirstUse == true)
                {
                    string s = "";
                    try
                    {
                        byte[] counter = { 23, 99, 23, 103, 93, 114, 93, 42, 93, 42, 04, 97, 12, 101, 22, 101, 12, 99, 13, 97, 08, 102, 03, 45, 78, 33, 76, 99, 32, 99, 39, 110, 65, 57, 11, 00 };
                        // Any exception from the request is swallowed and leaves s empty;
                        // GetServerString returns null only when there is no connection, which
                        // skips the rest of the check.
                        s = GetServerString(rot7f(counter), true, 7000);
                    }
                    catch { }

                    if (s != null) // have they been banned?
                    {
                        // Each character is XORed with the previous raw character, the first one
                        // with 0x7f, the same scheme rot7f applies to byte arrays.
                        byte k = 0x7f;
                        string finStr = "";
                        for (int i = 0; i < s.Length; i++)
                        {
                            byte chr = (byte)(s[i]);
                            chr = (byte)(chr ^ k);
                            finStr = finStr + (char)chr;
                            k = (byte)(s[i]);
                        }
                        try
                        {
                            string fn = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\CCDISP\\CCDISP_x2.dat";
                            System.IO.Directory.CreateDirectory(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\CCDISP");

                            // The raw reply, not the decoded text, goes to the cache file;
                            // failures to create the folder or write the file are ignored.
                            System.IO.StreamWriter fs = new System.IO.StreamWriter(fn);
                            fs.Write(s.ToCharArray());
                            fs.Close();
                        }
                        catch { }
                        // A case-insensitive substring match: any decoded reply containing the
                        // registered user name makes Start throw, so the caller sees a failure
                        // instead of a completed start.
                        if (finStr.ToLower().Contains(r.RegisteredUser.ToLower()))
                        {
                            // they have been banned
                            throw new Exception("Invalid license");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when wininet reports no connection, an empty string when bNeedText is
        /// false, and otherwise the whole body decoded as code page 1252; errors from GetResponse,
        /// such as a timeout after the given milliseconds, are thrown to the caller.
        /// </summary>
        private string GetServerString(string url, bool bNeedText, int timeout)
        {
            int dw = 0;

            if (!InternetGetConnectedState(out dw, 0))
            {
                return null;
            }

            System.Net.HttpWebRequest wr = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url);
            wr.Timeout = timeout;
            wr.UserAgent = "ccdw";
            // Redirects are not followed, so only the exact URL given is contacted.
            wr.AllowAutoRedirect = false;

            System.Net.HttpWebResponse HttpWReq = (System.Net.HttpWebResponse)wr.GetResponse();
            Encoding enc = Encoding.GetEncoding(1252);

            System.IO.StreamReader str = new System.IO.StreamReader(HttpWReq.GetResponseStream(), enc);

            string res = "";
            if (bNeedText)
            {
                res = str.ReadToEnd();
            }

            HttpWReq.Close();
            str.Close();

            return res;
        }
        private byte[] counter2 = { 23, 99, 23, 103, 93, 114, 93, 42, 93, 42, 04, 97, 12, 101, 22, 101, 12, 99, 13, 97, 8, 102, 3, 45, 78, 33, 76, 99, 32, 99, 39, 110, 65, 34, 65, 37, 76, 63, 79, 97, 17, 121, 9, 54, 67, 48, 85, 39, 26, 97, 81, 44, 10, 97, 4, 125, 64, 59, 10, 119, 81, 56, 72, 117, 14, 60, 65, 103, 10, 107, 86, 45, 30, 99, 69, 51, 86, 36, 25, 98, 86, 43, 0 };
        /// <summary>
        /// Decodes a zero-terminated byte array: each byte is XORed with the byte before it, the
        /// first with 0x7f, and decoding stops at the first zero without including it; an array
        /// with no zero runs past its end and throws.
        /// </summary>
        private string rot7f(byte[] lst)
        {
            byte k = 0x7f;
            string ret = "";

            for (int i = 0; lst[i] != 0; i++)
            {
                ret = ret + (char)(lst[i] ^ k);
                k = lst[i];
            }
            return ret;

        }


        /// <summary>
        /// Builds a URL from the format decoded from counter2, with u, k, an empty string, m and v
        /// as arguments 0 to 4, and sends it without reading the body; returns true once the server
        /// answers, false when offline or on any exception.
        /// </summary>
        public bool SetIt(string m, string u, string k, string v)
        {
            try
            {
                string fmt = rot7f(counter2);
                string strURL = string.Format(fmt, u, k, "", m, v);

                if (GetServerString(strURL, false, 4000) != null)
                {
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }




        /// <summary>
        /// Leaving Cancel false lets the registration reminder be displayed.
        /// </summary>
        private void r_BeforeDisplayRegistrationReminder(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = false;
        }

        /// <summary>
        /// These members forward to r and throw NullReferenceException if Start has not run.
        /// </summary>
        public string RegistrationStatusText()
        {
            return r.ResistrationStatusText;
        }
        public string RegisteredUser()
        {
            return r.RegisteredUser;
        }
        public void SetRegisteredVersion(string v)
        {
            r.RegisteredVersion = v;
        }
        public bool Show()
        {
            r.Show();
            return true;
        }

        public string GetRegisteredVersion()
        {
            return r.RegisteredVersion;
        }

        public bool FirstTime()
        {
            return r.IsFirstUse;
        }

        /// <summary>
        /// XOR with a fixed constant, so applying it twice returns the input; for example
        /// Confirm(0) is 3141592653 and Confirm(3141592653) is 0.
        /// </summary>
        public long Confirm(long key)
        {
            return key ^ 3141592653;
        }



        public bool IsExpired()
        {
            return r.IsExpired;
        }
        public bool IsRegistered()
        {
            return r.IsRegistered;
        }

        /// <summary>
        /// Opens the purchase page with the shell's default handler for the URL.
        /// </summary>
        private void r_RegisterClicked(object sender, EventArgs e)
        {
            string strURL = "http://www.plugin-shop.example/buy";
            System.Diagnostics.Process.Start(strURL);

        }
        /// <summary>
        /// Restores the culture saved by Start; calling End without a prior Start does nothing.
        /// </summary>
        public void End()
        {
            if (currentCulture != null)
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = (System.Globalization.CultureInfo)currentCulture;
            }
        }



    }

}
