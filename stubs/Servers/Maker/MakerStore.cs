// Stand-in for the maker's member records behind its account, credit and AI services: who may sign
// in (Data/accounts.json; passwords kept as the SHA-256 hex the app sends: demo@example.com /
// demo1234, alex@example.com / alex1234, sam@example.com / sam1234), each member's level and
// credits, and the credit history the Transactions page pages through. Kept in memory.
// Level and credits are purchases: every account is FREE (level 3) with 0 credits until a test
// calls SetPurchase.
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Servers.Maker
{
    public class MakerAccount
    {
        public long Id { get; set; }
        public string Email { get; set; }
        public string Name { get; set; }
        public string Password { get; set; }
        // Purchases, never read from the data file: only SetPurchase changes them.
        [JsonIgnore] public int Level { get; set; } = 3;
        [JsonIgnore] public int Credits { get; set; }
        public List<MakerTransaction> Transactions { get; } = new();
    }

    /// <summary>One credit movement, in the shape Transactions.razor.cs reads (CreditType 1 Add, 2 Subtract).</summary>
    public class MakerTransaction
    {
        public long Id { get; set; }
        public long MemberId { get; set; }
        public int CreditType { get; set; }
        public int CreditQty { get; set; }
        public string Reason { get; set; }
        public DateTime DateTransacted { get; set; }
    }

    public static class MakerStore
    {
        public static readonly object Lock = new();
        private static long _nextTransactionId;
        private static readonly Lazy<List<MakerAccount>> _accounts = new(() =>
            JsonSerializer.Deserialize<List<MakerAccount>>(
                File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "accounts.json")),
                new JsonSerializerOptions(JsonSerializerDefaults.Web)));

        /// <summary>The account with this email and password hash, or null.</summary>
        public static MakerAccount Find(string email, string pass) =>
            _accounts.Value.FirstOrDefault(a => string.Equals(a.Email, email?.Trim(), StringComparison.OrdinalIgnoreCase)
                                                && string.Equals(a.Password, pass, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// TEST-ONLY: stands in for a purchase. Tests call it in-process to give an account a level
        /// (1 ELITE, 2 PRO, 3 FREE) and a credit balance; a rise in credits is recorded as an Add
        /// transaction. Nothing else reaches it: no endpoint, data file or start setting.
        /// </summary>
        public static void SetPurchase(string email, int level, int credits)
        {
            lock (Lock)
            {
                var account = _accounts.Value.First(a => string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase));
                if (credits > account.Credits)
                {
                    Record(account, 1, credits - account.Credits, "Credits purchased");
                }
                account.Level = level;
                account.Credits = credits;
            }
        }

        /// <summary>Takes cost from the account's credits and records it; false when too few are left.</summary>
        public static bool Spend(MakerAccount account, int cost, string reason)
        {
            lock (Lock)
            {
                if (account.Credits < cost)
                {
                    return false;
                }
                account.Credits -= cost;
                Record(account, 2, cost, reason);
                return true;
            }
        }

        private static void Record(MakerAccount account, int creditType, int qty, string reason) =>
            account.Transactions.Add(new MakerTransaction
            {
                Id = Interlocked.Increment(ref _nextTransactionId),
                MemberId = account.Id,
                CreditType = creditType,
                CreditQty = qty,
                Reason = reason,
                DateTransacted = DateTime.UtcNow
            });
    }
}
