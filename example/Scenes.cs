using System;
using System.Collections.Generic;
using UnityEngine;

// The scenes as Unity's scene files would hold them, built in code, plus small builders that keep each one data-like.
public static partial class Scenes {
	static readonly Dictionary<string, GameObject> _prefabs = new Dictionary<string, GameObject>();

	public static void Register(string server) {
		Host.RegisterScene("menu", () => BuildMenu(server));
		Host.RegisterScene("LevelLoader", () => Go(null, "_LevelLoader_").AddComponent<NextLevelLoader>());
		RegisterLevels();
		RegisterRace();
		RegisterTraffic();
		RegisterCity();
	}

	// An asset built once (again if something destroyed it).
	public static GameObject Prefab(string name, Action<GameObject> build) {
		GameObject p;
		if (!_prefabs.TryGetValue(name, out p) || !p) {
			p = Host.Prefab(name);
			build(p);
			_prefabs[name] = p;
		}
		return p;
	}

	public static GameObject Go(GameObject parent, string name) {
		GameObject go = new GameObject(name);
		if (parent)
			go.transform.parent = parent.transform;
		return go;
	}

	public static T Add<T>(GameObject parent, string name) where T : Component {
		return Go(parent, name).AddComponent<T>();
	}

	public static UILabel Label(GameObject parent, string name, string text = "") {
		UILabel l = Add<UILabel>(parent, name);
		l.text = text;
		return l;
	}

	public static UIButton Button(GameObject parent, string name, MonoBehaviour target, string method) {
		UIButton b = Add<UIButton>(parent, name);
		if (target)
			b.onClick.Add(new EventDelegate(target, method));
		return b;
	}

	// A radio toggle; the Tag carries the value and the text the sheets read.
	public static UIToggle Toggle(GameObject parent, string name, int group, MonoBehaviour target, string method, int tagInt = 0, string tagText = null) {
		UIToggle t = Add<UIToggle>(parent, name);
		t.group = group;
		if (target)
			t.onChange.Add(new EventDelegate(target, method));
		if (tagText != null) {
			Tag tag = t.gameObject.AddComponent<Tag>();
			tag.IntValue = tagInt;
			tag.StringValue = tagText;
		}
		return t;
	}

	public static UISlider Slider(GameObject parent, string name, MonoBehaviour target = null, string method = null) {
		UISlider s = Add<UISlider>(parent, name);
		if (target)
			s.onChange.Add(new EventDelegate(target, method));
		return s;
	}

	// A tween that plays only when a script asks for it.
	public static T Tween<T>(GameObject go, float duration) where T : UITweener {
		T t = go.AddComponent<T>();
		t.duration = duration;
		t.enabled = false;
		return t;
	}

	// A scroll view (panel) holding a grid whose children UICenterOnChild centers.
	public static UICenterOnChild Scroller(GameObject parent, string name, UIScrollView.Movement movement = UIScrollView.Movement.Horizontal) {
		GameObject view = Go(parent, name);
		view.AddComponent<UIPanel>();
		view.AddComponent<UIScrollView>().movement = movement;
		GameObject grid = Go(view, name + "Grid");
		grid.AddComponent<UIGrid>();
		return grid.AddComponent<UICenterOnChild>();
	}

	// A sheet under the MenuSheetManager, with its panel (Objs) that it shows and hides.
	public static T Sheet<T>(GameObject manager, string name) where T : MenuSheet {
		T sheet = Add<T>(manager, name);
		sheet.Objs = new GameObject[] { Go(sheet.gameObject, name + "Panel") };
		return sheet;
	}
}
