/*
 * Initializes whichever Leaderboard the scroll view centers on. Each finished centering runs
 * OnCenterLeaderboard, which hands the stored APIManager to the matching board. On the first
 * Update, the view centers on the first board.
 */
using UnityEngine;

public class LeaderboardManager : MonoBehaviour
{
	public UIScrollView View;
	public UICenterOnChild CoC;
	public Leaderboard[] Leaderboards;

	private APIManager _api;
	private bool _init = true;

	// Use this for initialization
	void Awake ()
	{
		CoC.onFinished += OnCenterLeaderboard;
	}

	// Use this for initialization
	void Start ()
	{
	}

	// Update is called once per frame
	void Update ()
	{
		// Centering is delayed until the first Update rather than done in Awake or Start.
		if (_init)
		{
			_init = false;

			if (Leaderboards.Length > 0)
			{
				CoC.CenterOn(Leaderboards[0].transform);
			}
		}
	}

	public void Initialize(APIManager api)
	{
		_api = api;
	}

	private void OnCenterLeaderboard()
	{
		foreach(Leaderboard lb in Leaderboards)
		{
			// If Initialize was never called, the board receives a null API.
			if (lb.gameObject == CoC.centeredObject)
			{
				lb.Initialize(_api);
				break;
			}
		}
	}
}
