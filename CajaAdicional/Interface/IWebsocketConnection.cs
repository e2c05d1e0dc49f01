namespace CajaAdicional.Interface
{
    /// <summary>
    /// Implemented by the platform head: joins the Websockets factory to the platform's socket.
    /// </summary>
    public interface IWebsocketConnection
    {
        void Link();
    }

    /// <summary>
    /// Implemented by the platform head: plays a sound file of the app's assets.
    /// </summary>
    public interface IAudio
    {
        void PlayAudioFile(string fileName);
    }
}
