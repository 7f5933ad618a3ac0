/*
 * Delegate taking an encrypt flag and bytes, returning a byte array.
 */
namespace GooglePlayGames.BasicApi
{
    using GooglePlayGames.BasicApi.Multiplayer;

    public delegate byte[] BufferEncrypter(bool encrypt, byte[] data);
}
