namespace Lantedor.Synergis.Configuration.Settings
{
    /// <summary>
    /// The day a recurring task (e.g. the Directory database backup) runs; written by name.
    /// </summary>
    public enum WeekDays
    {
        /// <summary>Sunday.</summary>
        Sunday,
        /// <summary>Monday.</summary>
        Monday,
        /// <summary>Tuesday.</summary>
        Tuesday,
        /// <summary>Wednesday.</summary>
        Wednesday,
        /// <summary>Thursday.</summary>
        Thursday,
        /// <summary>Friday.</summary>
        Friday,
        /// <summary>Saturday.</summary>
        Saturday,
        /// <summary>Every day of the week.</summary>
        Everyday,
    }
}
