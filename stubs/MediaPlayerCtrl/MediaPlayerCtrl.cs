// Stand-in for Easy Movie Texture's MediaPlayerCtrl: shows no video, but a loaded movie reports ready and a played movie reports its end on the next frame, so intro movies finish.
using UnityEngine;

public class MediaPlayerCtrl : MonoBehaviour
{
    public delegate void VideoReady();
    public delegate void VideoEnd();

    public VideoReady OnReady;
    public VideoEnd OnEnd;

    string _fileName;
    bool _readyPending;
    bool _endPending;

    public void Load(string fileName)
    {
        _fileName = fileName;
        _readyPending = true;
        _endPending = false;
    }

    public void Play() => _endPending = true;

    void Update()
    {
        if (_readyPending)
        {
            _readyPending = false;
            OnReady?.Invoke();
        }
        else if (_endPending)
        {
            _endPending = false;
            OnEnd?.Invoke();
        }
    }
}
