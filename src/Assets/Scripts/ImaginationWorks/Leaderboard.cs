/*
 * Shows a scrolling leaderboard fed by paged API requests of 24 rows. Rows are cached in _chunk by
 * absolute rank, and the wrap table's indexes are those ranks minus _rowBase. As items scroll into
 * view, InitializeItem asks for the next page or the previous one, and only one request runs at a
 * time because SendQuery refuses while Loading is shown. The Show Me toggle reloads a window of up
 * to MAXROWS ranks centred on the player, and Show Top resets to rank 0.
 */
using System.Collections.Generic;
using UnityEngine;

public class LeaderboardRequestContext
{
	public int Offset;
	public int Count;
}

public class Leaderboard : MonoBehaviour
{
	/// <summary>
	/// Forward paging stops at this rank; in Show Me mode, the window spans half of it on each side
	/// of the player.
	/// </summary>
	private static int MAXROWS = 2000;

	public SSWrapTable Wrap;
	public string URL;
	public GameObject Loading;
	public UILabel ShowMe;

	protected APIManager _api;
	protected bool _showMe = false;
	protected Profile _profile;
	protected int _rowHigh;
	protected int _rowLow;
	protected int _rowBase = 0;
	/// <summary>
	/// Fetched rows by absolute rank; each row lists the name first and the value second.
	/// </summary>
	protected SSChunkList<System.Collections.IList> _chunk = new SSChunkList<System.Collections.IList>(5, 24);

	// Use this for initialization
	private void Awake ()
	{
		// An empty table until the first page arrives.
		Wrap.maxIndex = -1;
		Wrap.onInitializeItem += InitializeItem;
	}

	public void Initialize(APIManager api)
	{
		// Only the first call takes effect.
		if (_api != null)
		{
			return;
		}
			
		_profile = LocalPlayer.Instance().ActiveProfile;
		_rowHigh = MAXROWS;

		ShowMe.enabled = true;

		_api = api;

		LeaderboardRequestContext context = new LeaderboardRequestContext();
		context.Count = 24;
		context.Offset = 0;
		// Page queries take the form URL/offset-count/, for example URL/48-24/.
		SendQuery(URL + "/" + context.Offset.ToString() + "-" + context.Count.ToString() + "/", context);
	}

	protected void SendQuery(string query, LeaderboardRequestContext context, APIManager._ResponseCallback callback = null)
	{
		// A query sent while another is loading is dropped, not queued.
		if (Loading.activeSelf)
		{
			return;
		}

		Loading.SetActive(true);
		ShowMe.gameObject.SetActive(false);

		if (callback == null)
		{
			_api.SendDuxRequest(query, null, OnDataReceived, context);
		}
		else
		{
			_api.SendDuxRequest(query, null, callback, context);
		}
	}

	// Use this for initialization
	private void Start ()
	{
		Loading.SetActive(false);

		ShowMe.gameObject.SetActive(false);
	}

	// Update is called once per frame
	private void Update ()
	{
	}

	private void InitializeItem(GameObject go, int wrapIndex, int realIndex)
	{
		UILabel lhs = go.transform.GetChild(0).GetComponent<UILabel>();
		UILabel rhs = go.transform.GetChild(1).GetComponent<UILabel>();

		if (_api == null)
		{
			lhs.text = string.Empty;
			rhs.text = string.Empty;
			return;
		}

		// Turns the table index into an absolute rank; the displayed rank is one higher.
		realIndex += _rowBase;

		System.Collections.IList row = _chunk[realIndex];
		if (row != null)
		{
			// The player's own row is wrapped in NGUI yellow color markup when the profile is
			// registered (ID > 0) and the names match.
			if (_profile != null && _profile.ID > 0 && _profile.Name == row[0].ToString())
			{
				lhs.text = "[ffff00]" + (realIndex + 1).ToString() + ". " + row[0].ToString() + "[-]";
				rhs.text = FormatValue(row[1]);
			}
			else
			{
				lhs.text = (realIndex + 1).ToString() + ". " + row[0].ToString();
				rhs.text = FormatValue(row[1]);
			}
		}
		else
		{
			lhs.text = string.Empty;
			rhs.text = string.Empty;
		}

		// When the row below is not cached yet, the next 24 rows are requested, up to _rowHigh.
		if (_chunk[realIndex + 1] == null)
		{
			if (realIndex < _rowHigh)
			{
				LeaderboardRequestContext context = new LeaderboardRequestContext();
				context.Count = 24;
				context.Offset = realIndex + 1;
				SendQuery(URL + "/" + context.Offset.ToString() + "-" + context.Count.ToString() + "/", context);
			}
		}
		else if (Wrap.minIndex > 0 && realIndex == (Wrap.minIndex + _rowBase) && realIndex > _rowLow)
		{
			LeaderboardRequestContext context = new LeaderboardRequestContext();
			context.Count = 24;
			// At the top visible row, the 24 rows above it are requested, clamped at rank 0. For
			// example, row 30 asks for 6–29.
			context.Offset = realIndex - 24;
			if (context.Offset < 0)
			{
				context.Offset = 0;
			}
			SendQuery(URL + "/" + context.Offset.ToString() + "-" + context.Count.ToString() + "/", context);
		}
	}

	protected virtual string FormatValue(object value)
	{
		return value.ToString();
	}

	private void OnDataReceived(APIResponse r)
	{
		if (r.IsResponseSuccess())
		{
			System.Collections.IList list = r.Data as System.Collections.IList;

			// An empty page leaves the table as it was, but still clears the loading state.
			if (list.Count > 0)
			{
				LeaderboardRequestContext context = r.Context as LeaderboardRequestContext;
				int rank = context.Offset;
				foreach (object item in list)
				{
					System.Collections.IList progress = item as System.Collections.IList;
					_chunk[rank] = progress;
					++rank;
				}

				// The table bounds come from the cached range around the page, shifted by
				// _rowBase.
				Wrap.minIndex = _chunk.GetMinIndex(context.Offset) - _rowBase;
				Wrap.maxIndex = _chunk.GetMaxIndex(context.Offset) - _rowBase;
				Wrap.RefreshData();
			}
		}

		Loading.SetActive(false);

		ShowMe.gameObject.SetActive(true);
	}

	public void OnShowMeToggle()
	{
		Profile profile = _profile;
		if (profile == null)
		{
			return;
		}

		// Show Me needs a registered profile.
		if (profile.ID <= 0)
		{
			return;
		}

		bool prestate = _showMe;
		_showMe = !_showMe;

		if (prestate != _showMe)
		{
			if (_showMe)
			{
				ShowMe.text = "Show Top";
				// Asks for the page around the player; the response's "offset" gives the rank of
				// its first row.
				SendQuery(URL + "/" + profile.ID + "/", new LeaderboardRequestContext(), OnDataReceivedShowMe);
			}
			else
			{
				ShowMe.text = "Show Me";
				LeaderboardRequestContext context = new LeaderboardRequestContext();
				context.Count = 24;
				context.Offset = 0;
				SendQuery(URL + "/" + context.Offset.ToString() + "-" + context.Count.ToString() + "/", context, OnDataReceivedTop);
			}
		}
	}

	private void OnDataReceivedShowMe(APIResponse r)
	{
		ShowMe.gameObject.SetActive(true);

		if (r.IsResponseSuccess())
		{
			System.Collections.IList list = r.Data as System.Collections.IList;
			int bottom = SSTools.GetDictInt("offset", r.Dict);
			int myRow = -1;
			int index = 0;

			foreach (object item in list)
			{
				System.Collections.IList progress = item as System.Collections.IList;

				// The window centres on the player. For example, rank 1500 gives ranks 500–2500
				// with base 500, and rank 300 clamps to 0–1300 with base 0.
				if (myRow < 0 && progress[0].ToString() == LocalPlayer.Instance().ActiveProfile.Name)
				{
					myRow = bottom + index;
					_rowHigh = myRow + MAXROWS/2;
					_rowLow = myRow - MAXROWS/2;
					if (_rowLow < 0)
					{
						_rowLow = 0;
					}
					_rowBase = _rowLow;
				}

				_chunk[bottom + index] = progress;
				++index;
			}

			Wrap.minIndex = _chunk.GetMinIndex(bottom) - _rowBase;
			Wrap.maxIndex = _chunk.GetMaxIndex(bottom) - _rowBase;
			// Scrolls so that the player's row is in view.
			Wrap.ScrollToIndex(myRow - _rowBase);
			Wrap.RefreshData();
		}

		Loading.SetActive(false);
	}

	private void OnDataReceivedTop(APIResponse r)
	{
		// Back to the top: the table and window are reset before the normal handling.
		Wrap.Reset();
		_rowLow = 0;
		_rowHigh = MAXROWS;
		_rowBase = 0;
		OnDataReceived(r);
	}
}
