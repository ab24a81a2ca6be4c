// NAudio.Core also ships a DirectSoundOut (Windows DirectSound only): the name means the playback
// device of stubs/NAudio (NAudio.Devices) throughout this project.
extern alias devices;
global using DirectSoundOut = devices::NAudio.Wave.DirectSoundOut;
