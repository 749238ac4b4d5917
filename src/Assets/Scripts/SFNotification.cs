/*
 * Shows coloured notifications one at a time from a queue. Each Show call adds a typed message and
 * calls ShowMessage, which takes the head of the queue only when no timer is pending. After five
 * seconds the timer calls HideMessage, which fades the sprite out and then either shows the next
 * message or deactivates the object.
 */
using UnityEngine;

public class SFNotification : MonoBehaviour {

	public Color SuccessLabel;
	public Color SuccessBack;
	public Color WarningLabel;
	public Color WarningBack;
	public Color ErrorLabel;
	public Color ErrorBack;
	public UILabel _label;
	UISprite _back;
	vp_Timer _timer;
	TweenAlpha _twalpha;
	BetterList<SFMessage> _messages = new BetterList<SFMessage>();
	bool _init = true;

	void Awake(){
		_back = GetComponent<UISprite>();
		_twalpha = GetComponent<TweenAlpha>();
	}	
	
	/// <summary>
	/// Returns true if a message is already on screen or one was just started, and false only when
	/// the queue was empty. Clearing onFinished before the fade-in stops a leftover hide callback
	/// from running when the fade-in ends.
	/// </summary>
	private bool ShowMessage ()
	{
		if(_timer)
			return true;
		
		if ( _messages.size == 0)
			return false;
		
		_timer = vp_Timer.In(5, delegate(){HideMessage();} );		
		
		SFMessage message = _messages[0];
		_messages.RemoveAt(0);
		
		gameObject.SetActive(true);
		
		_label.text = message.Text;
		// Type 0 uses the success colours, 1 the warning colours, and any other value the error
		// colours.
		_label.color = message.Type == 0 ? SuccessLabel : message.Type == 1 ? WarningLabel : ErrorLabel;
		_back.color = message.Type == 0 ? SuccessBack : message.Type == 1 ? WarningBack : ErrorBack;
		
		_twalpha.onFinished.Clear();
		_twalpha.PlayForward();
		
		return true;
	}

	private void HideMessage ()
	{
		// When the fade-out ends, it moves on to the next queued message, so the queue drains
		// without polling.
		_twalpha.onFinished.Add(new EventDelegate(delegate() {
			if ( !ShowMessage() )
				gameObject.SetActive( false );
		}));
		_twalpha.PlayReverse();
	}
	
	public void CancelActiveMessage (bool clearQueue = true)
	{
		if(_timer)
		{
			_timer.Cancel();
			_timer = null;
			HideMessage();
		}
		
		_messages.Clear();
	}

	public void ShowSuccess( string text )
	{
		_messages.Add(new SFMessage(text, 0));
		ShowMessage();
	}
		
	public void ShowWarning( string text )
	{
		_messages.Add(new SFMessage(text, 1));
		ShowMessage();
	}
	
	public void ShowError( string text )
	{
		_messages.Add(new SFMessage(text, 2));
		ShowMessage();
	}
	
	// class used solely for holding up to chat type and message.. we could probably use a struct but it's
	// more confusing to work with a struct since it's a value type, so let's keep it like this
	private class SFMessage
	{
		private string _text;
		public string Text {  get {return _text; } }
		
		private int _type; // 0: success, 1: warning, 2: error
		public int Type { get { return _type; } }
		
		public SFMessage( string text, int type )
		{
			_text = text;
			_type = type;
		}
	}
}
