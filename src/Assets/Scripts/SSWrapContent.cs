/// <summary>
/// Refreshes every child item by passing each to UpdateItem with index 0.
/// </summary>
public class SSWrapContent : UIWrapContent {

	public void RedrawAll () 
	{
		for (int i = 0; i < transform.childCount; ++i) 
		{
			UpdateItem (transform.GetChild (i), 0);
		}
	}
}
