// Replacement for Nice3point.Revit.Toolkit, written from the add-in's callers: TransactionManager.Modify and its settings and runners.
using Autodesk.Revit.DB;
using Nice3point.Revit.Toolkit.Utils.TransactionManagers;

namespace Nice3point.Revit.Toolkit.Utils
{
    // The configure function's result picks the kind of scope: Transaction (Commit/RollBack),
    // GroupTransaction (Assimilate) or SubTransaction (Commit).
    public static class TransactionManager
    {
        public static TransactionModifier Modify(Document document)
        {
            return new TransactionModifier(document, new TransactionSettings());
        }

        public static TransactionModifier Modify(Document document, Func<ModifySettings, TransactionSettings> configure)
        {
            return new TransactionModifier(document, configure(new ModifySettings()));
        }

        public static GroupTransactionModifier Modify(Document document, Func<ModifySettings, GroupTransactionSettings> configure)
        {
            return new GroupTransactionModifier(document, configure(new ModifySettings()));
        }

        public static SubTransactionModifier Modify(Document document, Func<ModifySettings, SubTransactionSettings> configure)
        {
            configure(new ModifySettings());
            return new SubTransactionModifier(document);
        }
    }
}

namespace Nice3point.Revit.Toolkit.Utils.TransactionManagers
{
    public class ModifySettings
    {
        public TransactionSettings Transaction { get; } = new TransactionSettings();
        public GroupTransactionSettings GroupTransaction { get; } = new GroupTransactionSettings();
        public SubTransactionSettings SubTransaction { get; } = new SubTransactionSettings();
    }

    public class TransactionSettings
    {
        internal string Name { get; private set; } = "Modify";
        internal bool ClearAfterRollback { get; private set; }

        public TransactionSettings SetName(string name)
        {
            Name = name;
            return this;
        }

        public TransactionSettings EnableClearAfterRollback()
        {
            ClearAfterRollback = true;
            return this;
        }
    }

    public class GroupTransactionSettings
    {
        internal string Name { get; private set; } = "Modify";
        internal bool ModalHandlingDisabled { get; private set; }

        public GroupTransactionSettings SetName(string name)
        {
            Name = name;
            return this;
        }

        public GroupTransactionSettings DisableModalHandling()
        {
            ModalHandlingDisabled = true;
            return this;
        }
    }

    public class SubTransactionSettings
    {
    }

    // The action may end the scope itself; the runner ends it only while it is still started, and
    // rolls it back when the action throws.
    public class TransactionModifier
    {
        private readonly Document _document;
        private readonly TransactionSettings _settings;

        internal TransactionModifier(Document document, TransactionSettings settings)
        {
            _document = document;
            _settings = settings;
        }

        public void Commit(Action<Document, Transaction> action)
        {
            Run(action, true);
        }

        public void RollBack(Action<Document, Transaction> action)
        {
            Run(action, false);
        }

        private void Run(Action<Document, Transaction> action, bool commit)
        {
            using (var transaction = new Transaction(_document, _settings.Name))
            {
                transaction.Start();
                if (_settings.ClearAfterRollback)
                {
                    transaction.SetFailureHandlingOptions(transaction.GetFailureHandlingOptions().SetClearAfterRollback(true));
                }

                try
                {
                    action(_document, transaction);
                }
                catch
                {
                    if (transaction.GetStatus() == TransactionStatus.Started)
                    {
                        transaction.RollBack();
                    }

                    throw;
                }

                if (transaction.GetStatus() == TransactionStatus.Started)
                {
                    if (commit)
                    {
                        transaction.Commit();
                    }
                    else
                    {
                        transaction.RollBack();
                    }
                }
            }
        }
    }

    public class GroupTransactionModifier
    {
        private readonly Document _document;
        private readonly GroupTransactionSettings _settings;

        internal GroupTransactionModifier(Document document, GroupTransactionSettings settings)
        {
            _document = document;
            _settings = settings;
        }

        public void Assimilate(Action<Document, TransactionGroup> action)
        {
            using (var group = new TransactionGroup(_document, _settings.Name))
            {
                if (_settings.ModalHandlingDisabled)
                {
                    group.IsFailureHandlingForcedModal = false;
                }

                group.Start();
                try
                {
                    action(_document, group);
                }
                catch
                {
                    if (group.GetStatus() == TransactionStatus.Started)
                    {
                        group.RollBack();
                    }

                    throw;
                }

                if (group.GetStatus() == TransactionStatus.Started)
                {
                    group.Assimilate();
                }
            }
        }
    }

    public class SubTransactionModifier
    {
        private readonly Document _document;

        internal SubTransactionModifier(Document document)
        {
            _document = document;
        }

        public void Commit(Action<Document, SubTransaction> action)
        {
            using (var subTransaction = new SubTransaction(_document))
            {
                subTransaction.Start();
                try
                {
                    action(_document, subTransaction);
                }
                catch
                {
                    if (subTransaction.GetStatus() == TransactionStatus.Started)
                    {
                        subTransaction.RollBack();
                    }

                    throw;
                }

                if (subTransaction.GetStatus() == TransactionStatus.Started)
                {
                    subTransaction.Commit();
                }
            }
        }
    }
}
