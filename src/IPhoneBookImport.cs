using System;

namespace Com.HP.App.HPFaxUtilities
{
    /// <summary>
    /// Interface for parsing and populating Phone Book entries from a Phone Book file.
    /// </summary>
    public interface IPhoneBookImport
    {
        /// <summary>
        /// Both implementations shown return false instead of throwing when a parse fails, and
        /// store the cause in LastException.
        /// </summary>
        bool ParsePhoneBook(string pbFileName);

        /// <summary>
        /// Array of PhoneBookEntry objects with full entry name and associated phone number
        /// imported from Import PB file.
        /// </summary>
        ImportPhoneBookEntry[] PhoneBookEntries
        {
            get;
        }

        bool OverwriteEntries
        {
            get;
        }

        /// <summary>
        /// Exception holder for holding any exception that are
        /// generated during PB phone number/name parsing.
        /// </summary>
        Exception LastException
        {
            get;
        }
    }
}
