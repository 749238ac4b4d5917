/*
 * Shows text messages one at a time in an NGUI label that slides in from just outside the panel
 * edge, stays for 5 seconds, and slides back out. Add either queues a message or replaces the
 * queue, ShowMessage starts the timer and the slide-in, and HideMessage slides out and then shows
 * the next queued message. A set _timer marks a message as on screen. Start must run before Add,
 * because it caches the label and tween.
 */
using UnityEngine;

public class SSNotification : MonoBehaviour {	

	public ENotificationPlacement Placement;

	private UILabel _label;
	private TweenPosition _tween;
	private UIPanel _panel;

	private Transform _transf;

	private Vector3 _displayPosition;

	private BetterList<string> _messages = new BetterList<string>();

	private vp_Timer _timer;

	void Start(){

		_label = GetComponent<UILabel>();
		_tween = GetComponent<TweenPosition>();
		_panel = NGUITools.FindInParents<UIPanel>(gameObject);

		_transf = transform;
		_displayPosition = _transf.localPosition;

		if(Placement == ENotificationPlacement.Top){
			
			// localCorners[1] is the panel's top edge, so adding half the label height puts the
			// label just past that edge, out of view. The bottom case uses corner 3 the same way.
			float newY = _panel.localCorners[1].y + _label.localSize.y / 2;
			_transf.localPosition = new Vector3(_transf.localPosition.x, newY, _transf.localPosition.z);			
		} else {
			float newY = _panel.localCorners[3].y - _label.localSize.y / 2;
			_transf.localPosition = new Vector3(_transf.localPosition.x, newY, _transf.localPosition.z);			
		}

		_tween.from = _transf.localPosition;
		_tween.to = _displayPosition;
	}	

	void Update(){
	}	

	public void Add(string text, bool queue = true) {	

		if ( ContainsMessage(text) )
			return;	

		if(queue){
			_messages.Add(text);
			ShowMessage();
		} else {
		
			_messages.Clear();
			_messages.Add(text);
		
			// With a message showing, hiding it lets the slide-out callback show the single new
			// message.
			if(_timer){
				// si il y a un message qui est affiché en cours

				_timer.Cancel();
				_timer = null;
				HideMessage();

			} else {
				// si il y a pas de message qui est affiché

				ShowMessage();
			}
		}
	}	
	
	private bool ShowMessage ()
	{
		if(_timer)
			return true;
		
		if ( _messages.size == 0)
			return false;
		
		_timer = vp_Timer.In(5, delegate(){HideMessage();} );		
		
		string message = _messages[0];
		_messages.RemoveAt(0);
		
		gameObject.SetActive(true);
		
		_label.text = message;
		
		// Clears the hide callback so it does not run when the slide-in ends.
		_tween.onFinished.Clear();
		_tween.PlayForward();
		
		return true;
	}

	private void HideMessage ()
	{
		_tween.onFinished.Add(new EventDelegate(delegate() {
			if ( !ShowMessage() )
			{
				_label.text = string.Empty;
				gameObject.SetActive( false );
			}
		}));
		_tween.PlayReverse();
	}
	
	public void CancelActiveMessage (bool clearQueue = true)
	{
		if(_timer)
		{
			_timer.Cancel();
			_timer = null;
			_tween.ResetToBeginning();
			_label.text = string.Empty;	// else ContainsMessage takes the cancelled message as still shown
			
			this.gameObject.SetActive(false);
		}
		
		if(clearQueue)
			_messages.Clear();
	}

	void OnDestroy(){
		
		if(_timer){
			_timer.Cancel();
			_timer = null;
		}
	}

	private bool ContainsMessage(string text){
		
		// The label text counts too, so a message that is already on screen is not added again.
		if (_label.text == text)
			return true;

		foreach( string message in _messages){
			if( message == text)
				return true;
		}
		
		return false;
	}
}
