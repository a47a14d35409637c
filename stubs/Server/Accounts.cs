// Stands in for the backend's account service and its mailer: business accounts with e-mail
// verification codes and password-reset tokens, "e-mailed" by printing them on the console.
using System.Security.Cryptography;

namespace Server;

public class Accounts
{
    class Account
    {
        public string Id, Email, Password, Name, Code, ResetToken;
        public bool Verified;
        public List<string> Stores = new();
    }

    readonly Dictionary<string, Account> byEmail = new(StringComparer.OrdinalIgnoreCase);
    int lastId;

    static object Answer(bool ok, string message, Account a = null, bool verify = false) =>
        new { isSuccessful = ok, needsverification = verify, message, stores = a?.Stores };

    static string NewCode() => RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6");

    static void SendCode(Account a) =>
        Console.WriteLine($"[mail] to {a.Email}: your verification code is {a.Code}");

    public bool HasStore(string store)
    {
        lock (this)
            return store != null && byEmail.Values.Any(a => a.Stores.Contains(store));
    }

    public object Signup(SignupModel m)
    {
        var email = m.Email?.Trim() ?? "";
        if (email.Length < 3 || !email.Contains('@') || email.EndsWith('@'))
            return Answer(false, "Please enter a valid email address");
        if ((m.Password ?? "").Length < 6)
            return Answer(false, "The password must be at least 6 letters long");
        lock (this)
        {
            if (byEmail.TryGetValue(email, out var old) && old.Verified)
                return Answer(false, "An account with this email already exists, please sign in");
            var a = old ?? new Account { Id = (++lastId).ToString(), Email = email };
            a.Password = m.Password;
            a.Name = m.Name;
            a.Code = NewCode();
            if (a.Stores.Count == 0)
            {
                var store = string.Concat((string.IsNullOrWhiteSpace(m.SocialPage) ? email.Split('@')[0] : m.SocialPage.Trim()).Where(c => char.IsLetterOrDigit(c) || c == '.' || c == '_')).ToLowerInvariant();
                var name = store;
                for (var i = 2; byEmail.Values.Any(o => o.Stores.Contains(name)); i++)
                    name = store + i;
                a.Stores.Add(name);
            }
            byEmail[email] = a;
            SendCode(a);
            return Answer(true, "You'll receive a verification code in your email inbox.", null, true);
        }
    }

    public object Verify(VerificationModel m)
    {
        lock (this)
        {
            if (!byEmail.TryGetValue(m.Email?.Trim() ?? "", out var a))
                return Answer(false, "There is no account for this email, please sign up");
            if (a.Verified)
                return Answer(true, "Your email is already verified", a);
            if (m.Code?.Trim() == a.Code)
            {
                a.Verified = true;
                a.Code = null;
                return Answer(true, "Your email is verified", a);
            }
            return Answer(false, "The verification code is wrong");
        }
    }

    public object Signin(SigninModel m)
    {
        lock (this)
        {
            if (!byEmail.TryGetValue(m.Email?.Trim() ?? "", out var a) || a.Password != m.Password)
                return Answer(false, "Email or password is wrong");
            if (!a.Verified)
                return Answer(false, "Please verify your email first");
            return Answer(true, "Welcome back", a);
        }
    }

    public object RequestReset(ResetPasswordRequestModel m)
    {
        lock (this)
            if (byEmail.TryGetValue(m.Email?.Trim() ?? "", out var a))
            {
                a.ResetToken = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
                Console.WriteLine($"[mail] to {a.Email}: reset your password at http://app.example/authentication/resetpassword?token={a.ResetToken}&userId={a.Id}");
            }
        return Answer(true, "If this email is registered, we sent a link to reset your password");
    }

    public object Reset(ResetPasswordModel m)
    {
        lock (this)
        {
            var a = byEmail.Values.FirstOrDefault(x => x.Id == m.UserId);
            if (a == null || a.ResetToken == null || a.ResetToken != m.Token)
                return Answer(false, "This reset link is invalid or was already used, please request a new one");
            if ((m.NewPassword ?? "").Length < 6)
                return Answer(false, "The password must be at least 6 letters long");
            a.Password = m.NewPassword;
            a.ResetToken = null;
            return Answer(true, "Your password was changed, you can sign in now");
        }
    }
}
