// A stand-in for XACT in XNA Framework 3.1 (Microsoft.Xna.Framework.Audio): no files are read and nothing sounds;
// a sound bank gives a cue for any name, and the cue keeps that name.
namespace Microsoft.Xna.Framework.Audio
{
    public enum AudioStopOptions { AsAuthored, Immediate }

    public class AudioEngine
    {
        public AudioEngine(string settingsFile) { }
        public void Update() { }
    }

    public class WaveBank
    {
        public WaveBank(AudioEngine audioEngine, string streamingWaveBankFilename, int offset, short packetsize) { }
    }

    public class SoundBank
    {
        public SoundBank(AudioEngine audioEngine, string filename) { }
        public Cue GetCue(string name) { return new Cue(name); }
    }

    public class Cue
    {
        public string Name { get; private set; }
        internal Cue(string name) { Name = name; }
        public void Play() { }
        public void Stop(AudioStopOptions options) { }
        public void Pause() { }
    }
}
