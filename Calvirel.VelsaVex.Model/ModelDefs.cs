using System;

namespace Calvirel.VelsaVex.Model
{
    /// <summary>
    /// User model for registration: a registration code, a screen name and a hashed form of the
    /// code.
    /// </summary>
    public interface IBGirlsUser
    {
        string RegCode { get; }
        string ScreenName { get; }
        byte[] GetHashedCode();
    }

    /// <summary>
    /// Interface to define the model for the physical toy device.
    /// </summary>
    public interface IBGirlsDevice
    {
        /// <summary>
        /// Read through HashCode and stored through WriteHashCode on the toy device.
        /// </summary>
        byte[] HashCode { get; }
        void WriteHashCode(byte[] code);
        bool IsRegistered { get; }
        void SetBestFriend();
        void ResetBestFriend();
        bool IsNewBestFriendExist { get; }
        IDevice GetDevice();
    }
}
