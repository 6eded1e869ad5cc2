using System;

namespace Lantedor.Installation.Upgrades
{
    /// <summary>
    /// One step of the options-file and application-data upgrade run by
    /// <see cref="InstallHelper.UpgradeOptionsFiles"/>; its messages go out through
    /// <see cref="LogMessage"/>.
    /// </summary>
    public abstract class ProductUpgradeItem
    {
        public event EventHandler<MessageEventArgs> LogMessage;

        public abstract void Execute(InstallationType installationType);

        internal void Log(string message)
        {
            LogMessage?.Invoke(this, new MessageEventArgs(message));
        }

        internal void Log(string format, params object[] args)
        {
            Log(string.Format(format, args));
        }
    }
}
