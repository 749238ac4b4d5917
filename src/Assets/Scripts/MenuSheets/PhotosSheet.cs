/*
 * Shows saved screenshots from the persistent data folder in a wrapping, centering scroller,
 * highest-numbered first. Initialize collects and sorts the file list. OnInitializeItem runs
 * whenever the wrap content recycles an item: it frees that item's texture and queues a load for
 * the image it now shows. Update loads queued images one at a time with a pause between them.
 * Loading is held while items are being recycled, until centering finishes or the sheet activates.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using static SSTools;
using System.IO;

public class PhotoData
{
  public GameObject loading;
  public UITexture ui_tex;
  public int imageidx;
}

public class PhotosSheet : MenuSheet
{
  public UIGrid Grid;
  public SSWrapContent Wrap;
  public UICenterOnChild CoC;
  public GameObject ItemPrefab;

  protected List<string> _files = new List<string>();
  protected Queue<PhotoData> _loadQueue = new Queue<PhotoData>();
  /// <summary>
  /// Zero holds loading. Any other value is the time after which the next queued image may load.
  /// </summary>
  protected float _loadTime;

  protected override void Update()
  {
    base.Update();

    // Loads at most one image per pass, then waits 0.05 s before the next.
    if (_loadTime > 0 && _loadTime < Time.time) {
      if (_loadQueue.Count > 0) {
        PhotoData data = _loadQueue.Dequeue();
        var bytes = File.ReadAllBytes(_files[data.imageidx]);
        Texture2D tex = null;
        if (data.ui_tex.mainTexture != null) {
          tex = data.ui_tex.mainTexture as Texture2D;
        }
        else {
          // LoadImage resizes the texture to match the decoded image, so this starting size is
          // replaced.
          tex = new Texture2D(1024, 768);
        }

        tex.LoadImage(bytes);

        data.ui_tex.mainTexture = tex;
        data.loading.SetActive(false);

        _loadTime = Time.time + 0.05f;
      }
    }
  }

  public override void DeactivateSheet()
  {
    base.DeactivateSheet();

    List<Transform> list = Grid.GetChildList();
    foreach (Transform child in list) {
      UITexture tex = child.GetComponent<UITexture>();
      // Frees the textures of grid items when the sheet closes.
      if (tex != null && tex.mainTexture != null) {
        DestroyImmediate(tex.mainTexture);
      }
    }
  }

  public override void ActivateSheet()
  {
    base.ActivateSheet();
    Wrap.RedrawAll();
    _loadTime = Time.time + 0.25f;
  }

  public override void OnFadeInCompleted()
  {
    base.OnFadeInCompleted();
    if (_files.Count == 0) {
      _manager.Notification.Add("No images in gallery", true);
    }
  }

  public override void Initialize(MenuSheetManager mgr, APIManager api, LocalPlayer local, GameDataProperties gd)
  {
    base.Initialize(mgr, api, local, gd);

    string[] files = Directory.GetFiles(Application.persistentDataPath);
    foreach (string file in files) {
      // Keeps only paths that contain "PTS" and contain ".jpg" somewhere after the first
      // character.
      if (file.IndexOf("PTS") >= 0) {
        if (file.IndexOf(".jpg") > 0) {
          _files.Add(file);
        }
      }
    }

    // Matching names must end in _<digits>.jpg for int.Parse to succeed. The digits run from after
    // the last underscore to just before the four-character extension, so PTS_1234.jpg yields
    // 1234. Higher numbers sort first.
    _files.Sort((s1, s2) => {
      int index = s1.LastIndexOf("_");
      int t1 = int.Parse(s1.Substring(index + 1, s1.Length - index - 5));

      index = s2.LastIndexOf("_");
      int t2 = int.Parse(s2.Substring(index + 1, s2.Length - index - 5));

      return t2 - t1;
    }
    );

    CoC.onFinished += OnCenterOnObject;
    Wrap.onInitializeItem += OnInitializeItem;
  }

  void OnCenterOnObject()
  {
    _loadTime = Time.time + 0.25f;
  }

  /// <summary>
  /// Maps an unbounded wrap index into the range 0 to Count-1, and needs a nonzero Count. C# %
  /// keeps the sign of the dividend, so with 5 files -7 % 5 is -2, which becomes 3.
  /// </summary>
  int RealIndexToImageIndex(int realIndex)
  {
    int index = realIndex % _files.Count;
    if (index < 0) {
      index = _files.Count + (realIndex % _files.Count);
    }
    return index;
  }

  void OnInitializeItem(GameObject go, int wrapIndex, int realIndex)
  {
    WidgetHelper wh = go.GetComponent<WidgetHelper>();
    GameObject loading = wh.Objects[0];
    UITexture uitex = go.GetComponent<UITexture> ();

    // With no files, the item is blanked and its extra object is hidden.
    if (_files.Count == 0) {
      loading.SetActive(false);
      wh.Objects[1].SetActive(false);
      uitex.mainTexture = null;
      return;
    }
    wh.Objects[1].SetActive(true);

    int imageidx = RealIndexToImageIndex(realIndex);

    (wh.Widgets[0] as UILabel).text = (imageidx + 1).ToString() + " / " + _files.Count.ToString();
    // The Tag records the image index so OnDeletePhoto knows which file this item shows.
    go.GetComponent<Tag>().IntValue = imageidx;

    PhotoData data = new PhotoData();
    data.ui_tex = uitex;
    if (data.ui_tex.mainTexture != null) {
      // Frees the previous image's texture before queuing a fresh load.
      DestroyImmediate(data.ui_tex.mainTexture);
    }
    data.ui_tex.mainTexture = null;
    data.imageidx = imageidx;
    data.loading = loading;
    data.loading.SetActive(true);
    _loadQueue.Enqueue(data);

    // Holds loading while scrolling recycles items. OnCenterOnObject resumes it.
    _loadTime = 0;
  }

  /// <summary>
  /// After removal, pending loads may point at shifted indices, so the queue is cleared, all items
  /// are redrawn, and loading resumes after 0.1 s.
  /// </summary>
  public void OnDeletePhoto()
  {
    Tag tag = NGUITools.FindInParents<Tag>(UIButton.current.transform);
    File.Delete(_files[tag.IntValue]);
    _files.RemoveAt(tag.IntValue);

    _loadQueue.Clear();
    Wrap.RedrawAll();
    _loadTime = Time.time + 0.1f;
  }
}
