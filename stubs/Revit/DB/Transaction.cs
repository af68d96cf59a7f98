// Stand-in for the Revit host (not Revit itself): transactions, sub-transactions and groups over the document's undo log.
namespace Autodesk.Revit.DB
{
    public enum TransactionStatus
    {
        Uninitialized = 0,
        Started = 1,
        RolledBack = 2,
        Committed = 3,
        Pending = 4,
        Error = 5,
        Proceed = 6
    }

    internal enum ScopeKind
    {
        Group,
        Transaction,
        SubTransaction
    }

    internal class TransactionScope
    {
        public TransactionScope(ScopeKind kind) { Kind = kind; }
        public ScopeKind Kind { get; }
        public bool IsTransaction => Kind != ScopeKind.Group;
        public List<Action> Undo { get; } = new List<Action>();
    }

    public class FailureHandlingOptions
    {
        internal bool ClearAfterRollback;

        public FailureHandlingOptions SetClearAfterRollback(bool clearAfterRollback)
        {
            ClearAfterRollback = clearAfterRollback;
            return this;
        }
    }

    // Common life cycle of the three kinds of scope.
    public abstract class TransactionBase : IDisposable
    {
        private readonly ScopeKind _kind;
        private TransactionScope _scope;
        private TransactionStatus _status = TransactionStatus.Uninitialized;

        internal TransactionBase(Document document, ScopeKind kind, string name)
        {
            Document = document ?? throw new Exceptions.ArgumentException("The document is null.");
            _kind = kind;
            Name = name;
        }

        internal Document Document { get; }
        public string Name { get; set; }
        public TransactionStatus GetStatus() => _status;

        internal TransactionStatus DoStart()
        {
            if (_status != TransactionStatus.Uninitialized)
                throw new Exceptions.InvalidOperationException("The scope has already been started.");
            _scope = new TransactionScope(_kind);
            Document.OpenScope(_scope);
            return _status = TransactionStatus.Started;
        }

        internal TransactionStatus DoEnd(bool commit)
        {
            if (_status != TransactionStatus.Started)
                throw new Exceptions.InvalidOperationException("The scope has not been started or has already ended.");
            Document.CloseScope(_scope, commit);
            return _status = commit ? TransactionStatus.Committed : TransactionStatus.RolledBack;
        }

        public void Dispose()
        {
            if (_status == TransactionStatus.Started && Document.Scopes.Contains(_scope))
                DoEnd(false);
        }
    }

    public class Transaction : TransactionBase
    {
        private FailureHandlingOptions _options = new FailureHandlingOptions();

        public Transaction(Document document, string name) : base(document, ScopeKind.Transaction, name) { }

        /// <summary>
        /// A transaction with no name starts here without error, unlike Revit, which refuses to
        /// start an unnamed transaction.
        /// </summary>
        public TransactionStatus Start() => DoStart();
        /// <summary>
        /// Always ends as Committed; in Revit, failure processing during a commit can roll the
        /// transaction back and return RolledBack.
        /// </summary>
        public TransactionStatus Commit() => DoEnd(true);
        public TransactionStatus RollBack() => DoEnd(false);
        public FailureHandlingOptions GetFailureHandlingOptions() => _options;
        public void SetFailureHandlingOptions(FailureHandlingOptions options) => _options = options;
    }

    public class SubTransaction : TransactionBase
    {
        public SubTransaction(Document document) : base(document, ScopeKind.SubTransaction, null) { }
        public TransactionStatus Start() => DoStart();
        public TransactionStatus Commit() => DoEnd(true);
        public TransactionStatus RollBack() => DoEnd(false);
    }

    public class TransactionGroup : TransactionBase
    {
        public TransactionGroup(Document document, string name) : base(document, ScopeKind.Group, name) { }
        public bool IsFailureHandlingForcedModal { get; set; } = true;
        public TransactionStatus Start() => DoStart();
        public TransactionStatus Assimilate() => DoEnd(true);
        public TransactionStatus RollBack() => DoEnd(false);
    }
}
