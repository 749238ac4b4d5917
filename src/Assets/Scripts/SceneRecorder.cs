/*
 * Records the world position and rotation of chosen transforms each physics step and replays any
 * moment by interpolating between neighbouring samples. The sample table is built lazily from
 * Objects, plus all descendants when Recursive is set. Record starts sampling and enables the
 * component so FixedUpdate adds samples, Stop disables it, and ShowTime takes a 0 to 1 fraction of
 * the recorded span. Each pass adds one sample to every list, so all lists share indexes.
 */
using UnityEngine;
using System.Collections.Generic;

public class SceneRecorder : MonoBehaviour {
    private class RecordSample {
        public Vector3 pos;
        public Quaternion rot;
        public float time;

        public RecordSample(Vector3 p, Quaternion r, float t) {
            pos = p;
            rot = r;
            time = t;
        }
    }
    public Transform[] Objects;

    public bool Recursive = true;
    private bool _record = false;
    private float _startTime;
    private float _endTime;
    private float _offset;
    private Dictionary<Transform, List<RecordSample>> _samples;

    public float EndTime {
        get {
            return _endTime;
        }
    }

    /// <summary>
    /// Built once; a transform reached twice makes Dictionary.Add throw.
    /// </summary>
    private Dictionary<Transform, List<RecordSample>> Samples {
        get {
            if (_samples == null) {
                _samples = new Dictionary<Transform, List<RecordSample>>();
                foreach (Transform obj in Objects) {
                    Collect(obj);
                }
            }
            return _samples;
        }
    }

    public float StartTime {
        get {
            return _startTime;
        }
    }

    private void Collect(Transform t) {
        _samples.Add(t, new List<RecordSample>());

        if (Recursive) {
            for (int i = 0; i < t.childCount; ++i) {
                Collect(t.GetChild(i));
            }
        }
    }

    private void FixedUpdate() {
        if (_record) {
            foreach (Transform t in Samples.Keys) {
                List<RecordSample> s = Samples[t];
                s.Add(new RecordSample(t.position, t.rotation, Time.time));
            }
        }
    }

    public void Record(float offset = 0) {
        _record = true;
        _startTime = Time.time - 0.02f + offset;
        foreach (Transform t in Samples.Keys) {
            List<RecordSample> s = Samples[t];
            s.Clear();
        }

        // One real sample is taken, then copied until each list holds offset over the fixed step
        // samples: offset 0.1 at step 0.02 gives 5.
        if(offset != 0) {
            FixedUpdate();
            int n = Mathf.RoundToInt(Mathf.Abs(offset / Time.fixedDeltaTime));
            foreach (Transform t in Samples.Keys) {
                List<RecordSample> s = Samples[t];
                // prev is the stored sample itself, so changing its time changes the list entry.
                RecordSample prev = s[s.Count - 1];
                prev.time -= 0.02f + offset;
                for (int i = s.Count; i < n; ++i) {
                    s.Add(new RecordSample(prev.pos, prev.rot, prev.time));
                }
            }
        }
        FixedUpdate();
        foreach (Transform t in Samples.Keys) {
            List<RecordSample> s = Samples[t];
            s[s.Count - 1].time -= 0.02f;
        }

        // Enabling lets Unity call FixedUpdate each physics step from here on.
        enabled = true;
    }

    public void Stop() {
        _record = false;
        _endTime = Time.time;
        enabled = false;
    }

    public void ShowTime(float time) {
        if (Samples.Count == 0) {
            return;
        }

        float t = _startTime + (_endTime - _startTime) * time;
        // Indexes come from this object's own list, so it must be among the recorded transforms.
        List<RecordSample> s = Samples[transform];

        // Example: 50 samples at 0.5 give indexes 24 and 25; at 1.0 both are 49, showing the last
        // sample.
        int ind = (int)((s.Count) * time);
        ind -= 1;
        if (ind < 0) {
            ind = 0;
        }

        int ind2 = ind;
        if (ind2 < s.Count - 1) {
            ind2 = ind + 1;
        }

        float timediff = s[ind2].time - s[ind].time;
        float timelerp = 0;
        if (timediff > 0) {
            timelerp = (t - s[ind].time) / timediff;
        }

        Interpolate(ind, ind2, timelerp);
    }

    private void Interpolate(int idx1, int idx2, float t) {
        foreach(Transform tf in Samples.Keys) {
            List<RecordSample> s = Samples[tf];
            // Lerp and Slerp clamp the blend to 0..1.
            tf.rotation = Quaternion.Slerp(s[idx1].rot, s[idx2].rot, t);
            tf.position = Vector3.Lerp(s[idx1].pos, s[idx2].pos, t);
        }
    }
}
