/*
 * Declares typed get and set of preferences keyed by UserSetting.
 */
using ValmeLia.Core.Models.Enums;

public interface IUserService
{
    T GetPreference<T>(UserSetting key);
    void SetPreference<T>(UserSetting key, T value);
}
