// Stand-in for the SyD.Shareware registration component, which no registry serves: the members that
// RegWrapperP calls, with a real evaluation record per product. It answers unpaid and accepts no key.
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace SyD.Shareware
{
    public enum EvaluationMode { Constant }

    public class Registration
    {
        public delegate void RegisterEventHandler(object sender, EventArgs e);
        public event RegisterEventHandler RegisterClicked;
        public event CancelEventHandler BeforeDisplayRegistrationReminder;

        // The paid user; only a test's own call sets it.
        public static string PaidUser;

        public bool AllowUseBeyondEvaluation;
        public int EvalDays;
        public EvaluationMode EvaluationType;
        public int SoftNagPeriod;
        public bool UseSoftNag;
        public int HardNagDays;
        public bool IsFirstUse;

        private readonly string productName;
        private readonly string record;
        private DateTime firstUse;
        private string version;

        public Registration(string key, string vendor, string productId, string productName)
        {
            this.productName = productName;
            record = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), vendor, productId);
        }

        public void Check()
        {
            IsFirstUse = !File.Exists(record);
            if (IsFirstUse)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(record));
                firstUse = DateTime.Today;
                Save();
                return;
            }
            string[] lines = File.ReadAllLines(record);
            firstUse = DateTime.Parse(lines[0], CultureInfo.InvariantCulture);
            version = lines.Length > 1 && lines[1] != "" ? lines[1] : null;
        }

        private void Save()
        {
            File.WriteAllLines(record, new[] { firstUse.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), version });
        }

        private int DaysLeft { get { return EvalDays - (DateTime.Today - firstUse).Days; } }
        public bool IsRegistered { get { return PaidUser != null; } }
        public bool IsExpired { get { return !IsRegistered && DaysLeft <= 0; } }
        public string RegisteredUser { get { return PaidUser ?? "Unregistered"; } }

        public string ResistrationStatusText
        {
            get
            {
                if (IsRegistered) return "Registered to " + PaidUser;
                return IsExpired ? "The evaluation period has expired." : DaysLeft + " evaluation days left.";
            }
        }

        public string RegisteredVersion
        {
            get { return version; }
            set { version = value; Save(); }
        }

        public void Show()
        {
            CancelEventArgs e = new CancelEventArgs();
            if (BeforeDisplayRegistrationReminder != null) BeforeDisplayRegistrationReminder(this, e);
            if (e.Cancel) return;

            using (Form form = new Form { Text = productName, Width = 360, Height = 150 })
            {
                Button register = new Button { Text = "Register", Left = 150, Top = 70 };
                Button close = new Button { Text = "Close", Left = 240, Top = 70, DialogResult = DialogResult.Cancel };
                register.Click += delegate { if (RegisterClicked != null) RegisterClicked(this, EventArgs.Empty); };
                form.Controls.Add(new Label { Text = ResistrationStatusText, Left = 12, Top = 20, Width = 320 });
                form.Controls.Add(register);
                form.Controls.Add(close);
                form.CancelButton = close;
                form.ShowDialog();
            }
        }
    }
}
