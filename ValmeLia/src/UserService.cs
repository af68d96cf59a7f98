/*
 * Reads and writes user preferences in the application settings store, using each UserSetting's
 * GetDescription() text as the property name. GetPreference converts the stored value to T and
 * turns a failed cast into InvalidOperationException. SetPreference assigns the value and saves at
 * once, rewrapping ArgumentException and InvalidOperationException.
 */
using System;
using System.Collections.Generic;

using ValmeLia.Core;
using ValmeLia.Core.Models.Enums;
using ValmeLia.Core.Extensions;

public class UserService : IUserService
{
    public T GetPreference<T>(UserSetting key)
    {
        try
        {
            var value = ValmeLia.Core.Properties.Settings.Default[key.GetDescription()];
            if (value == null)
            {
                throw new KeyNotFoundException("Specified UserSettings key not found.");
            }
            // A stored "5" read as int becomes 5. Text such as "abc" throws FormatException, which
            // is not caught here.
            return (T)Convert.ChangeType(value, typeof(T));
        }
        catch (InvalidCastException)
        {
            throw new InvalidOperationException($"Preference value associated with the specified UserSettings key is not of type {typeof(T).Name}.");
        }
    }
    public void SetPreference<T>(UserSetting key, T value)
    {
        try
        {
            ValmeLia.Core.Properties.Settings.Default[key.GetDescription()] = value;
            // Saving on every call persists each change at once, without a separate commit step.
            ValmeLia.Core.Properties.Settings.Default.Save();
        }
        catch (ArgumentException e)
        {
            throw new ArgumentException("Invalid user setting key.", e);
        }
        catch (InvalidOperationException e)
        {
            throw new InvalidOperationException("Failed to save the preference value.", e);
        }
    }
}
