/*
 * Recycles a fixed set of child rows in a vertically scrolling NGUI panel so they can stand for a
 * longer indexed list. Start sorts the children, stacks them down from the top of the view, and
 * hooks WrapContent to the panel's clip-move event, so each scroll step moves rows that drifted
 * past one end of the strip to the other end. A row's data index is derived from its local y
 * relative to _tableTop, and onInitializeItem is raised when a row is placed so the owner can fill
 * it. ResetChildPositions must run before WrapContent, or the index math uses an unset top.
 */
using UnityEngine;
using System.Collections.Generic;

public class SSWrapTable : MonoBehaviour {
    /// <summary>
    /// 回调
    /// </summary>
    public delegate void OnInitializeItem(GameObject go, int wrapIndex, int realIndex);
    /// <summary>
    /// Inclusive bounds on the data index a row may wrap to; a move that would land outside them is
    /// refused.
    /// </summary>
    public int maxIndex;
    public int minIndex;
    /// <summary>
    /// Row spacing in local units, used both to place rows and to turn a y position back into a
    /// data index.
    /// </summary>
    public int itemSize = 100;
    public bool cullContent = true;
    public OnInitializeItem onInitializeItem;
    /// <summary>
    /// While true, WrapContent fills every row it visits, not only the ones it moves; Start clears
    /// it after the first pass.
    /// </summary>
    private bool mFirstTime = true;
    /// <summary>
    /// A row's position in this list is the wrapIndex handed to the callback.
    /// </summary>
    private List<Transform> mChildren = new List<Transform>();
    private Transform mTrans;
    private UIPanel mPanel;
    private UIScrollView mScroll;
    private bool mHorizontal = false;
    /// <summary>
    /// Local y of data index 0, set by ResetChildPositions.
    /// </summary>
    private float _tableTop;
    
	protected virtual void Start () 
    {
        // Sorting fills mChildren and caches the panel and scroll view that WrapContent relies on.
        SortBasedOnScrollMovement();
        WrapContent();
        if(mScroll != null)
        {
            mScroll.GetComponent<UIPanel>().onClipMove = OnMove;
        }
        mFirstTime = false;
	}

    protected virtual void OnMove(UIPanel panel) { WrapContent(); }


    [ContextMenu("Sort Based on Scroll Movement")]
    public void SortBasedOnScrollMovement()
    {
        if(!CacheScrollView())
        {
            return;
        }
        // Rebuilt from the current transform children on each call, so rows added later are picked
        // up by calling this again.
        mChildren.Clear();
        for(int i = 0; i < mTrans.childCount; i++)
        {
            mChildren.Add(mTrans.GetChild(i));
        }
        if(mHorizontal)
        {
            mChildren.Sort(UIGrid.SortHorizontal);
        }
        else
        {
            mChildren.Sort(UIGrid.SortVertical);
        }

        ResetChildPositions();
    }
    /// <summary>
    /// Sort the list alphabetically.
    /// </summary>
    [ContextMenu("Sort Alphabetically")]
    public void SortAlphabetically()
    {
        if(!CacheScrollView())
        {
            return;
        }
        mChildren.Clear();
        for(int i = 0; i < mTrans.childCount; i++)
        {
            mChildren.Add(mTrans.GetChild(i));
        }
        mChildren.Sort(UIGrid.SortByName);
        ResetChildPositions();
    }

    /// <summary>
    /// Returns false when there is no scroll view or its movement is neither purely horizontal nor
    /// vertical; callers then leave rows untouched.
    /// </summary>
    protected bool CacheScrollView()
    {
        mTrans = transform;
        mPanel = NGUITools.FindInParents<UIPanel>(gameObject);
        mScroll = mPanel.GetComponent<UIScrollView>();
        if(mScroll == null)
        {
            return false;
        }
        if(mScroll.movement == UIScrollView.Movement.Horizontal)
        {
            mHorizontal = true;
        }
        else	if(mScroll.movement == UIScrollView.Movement.Vertical)
        {
            mHorizontal = false;
        }
        else
        {
            return false;
        }
        return true;
    }
    
     
     /// <summary>
   /// Position all child objects.
   /// </summary>
    void ResetChildPositions()
    {
        // With a view 400 high and zero softness the top is 200; with itemSize 100 rows sit at
        // 200, 100, 0, -100 and so on, always at x 0.
        _tableTop = mPanel.GetViewSize().y / 2.0f - mPanel.clipSoftness.y;
        
        for(int i = 0, imax = mChildren.Count; i < imax; ++i)
        {
            Transform t = mChildren[i];
            t.localPosition = new Vector3(0f, _tableTop - (i * itemSize), 0f);
        }
    }

    public void WrapContent()
    {
        // Half the strip's length: 5 rows of 100 give 250, so a row more than 250 from the view
        // center wraps by ext2, 500.
        float extents = itemSize * mChildren.Count * 0.5f;
        Vector3[] corners = mPanel.worldCorners;
        
        // Corners are brought into this object's space so rows and view compare directly; corner 0
        // is bottom-left and 2 is top-right.
        for (int i = 0; i < 4; ++i)
        {
            Vector3 v = corners[i];
            v = mTrans.InverseTransformPoint(v);
            corners[i] = v;
        }
        
        Vector3 center = Vector3.Lerp(corners[0], corners[2], 0.5f);
        
        bool allWithinRange = true;
        float ext2 = extents * 2f;
        float min = corners[0].y - itemSize;
        float max = corners[2].y + itemSize;
        
        for (int i = 0, imax = mChildren.Count; i < imax; ++i)
        {
            Transform t = mChildren[i];
            float distance = t.localPosition.y - center.y;
            
            // Example: with center 0, a row at -300 moves to 200, which maps to index 0 when
            // _tableTop is 200.
            if (distance < -extents)
            {
                Vector3 pos = t.localPosition;
                pos.y += ext2;
                distance = pos.y - center.y;

                int realIndex = CalculateRealIndex(pos.y);
                float nodeTop = pos.y - itemSize / 2;
                // Rejects indexes outside minIndex..maxIndex and any position more than half a row
                // above the top row; the row then stays put and the list edge is flagged.
                if(realIndex <= maxIndex && realIndex >= minIndex && nodeTop <= _tableTop)
                {
                    t.localPosition = pos;
                    UpdateItem(t, i);

                    t.name = realIndex.ToString();
                }
                else
                {
                    allWithinRange = false;
                }
            }
            else if (distance > extents)
            {
                Vector3 pos = t.localPosition;
                pos.y -= ext2;
                distance = pos.y - center.y;

                int realIndex = CalculateRealIndex(pos.y);
                float nodeTop = pos.y - itemSize / 2;
                if (realIndex <= maxIndex && realIndex >= minIndex && nodeTop <= _tableTop)
                {
                    t.localPosition = pos;
                    UpdateItem(t, i);

                    t.name = realIndex.ToString();
                }
                else
                {
                    allWithinRange = false;
                }
            }
            else if (mFirstTime)
            {
                UpdateItem(t, i);
            }

            if (cullContent)
            {
                // The distance is shifted by the clip offset and this object's offset, then tested
                // against the view's bottom and top, each widened by one row.
                distance += mPanel.clipOffset.y - mTrans.localPosition.y;
                // A row that is currently pressed keeps its active state.
                if(!UICamera.IsPressed(t.gameObject))
                {
                    bool vis = (distance > min && distance < max);
                    NGUITools.SetActive(t.gameObject, vis, false);    
                }
            }
        }
        // When any row hit an edge the scroll view is told to spring back within the panel;
        // otherwise restriction is lifted so scrolling continues.
        mScroll.restrictWithinPanel = !allWithinRange;
    }

    private void OnValidate()
    {
    }

    /// <summary>
    /// Uses the same index formula as CalculateRealIndex on the row's current y; does nothing when
    /// no callback is set.
    /// </summary>
    protected virtual void UpdateItem(Transform item, int index)
    {
        if (onInitializeItem != null)
        {
            int realIndex = Mathf.Abs(Mathf.RoundToInt((item.localPosition.y - _tableTop) / itemSize));
            onInitializeItem(item.gameObject, index, realIndex);
        }
    }

    /// <summary>
    /// Reads the row's current y; the float overload lets WrapContent test a position before moving
    /// the row.
    /// </summary>
    protected int CalculateRealIndex(Transform item)
    {
        int realIndex = Mathf.Abs(Mathf.RoundToInt((item.localPosition.y - _tableTop) / itemSize));
        return realIndex;
    }

    protected int CalculateRealIndex(float y)
    {
        // Abs folds positions above the top onto positive indexes too, which is why WrapContent
        // adds its own top check. Example: top 200, y -300 gives -5, so index 5.
        int realIndex = Mathf.Abs(Mathf.RoundToInt((y - _tableTop) / itemSize));
        return realIndex;
    }

    /// <summary>
    /// Re-raises the callback for every row in place, for when the data changed but positions did
    /// not.
    /// </summary>
    public void RefreshData()
    {
        for(int i = 0, imax = mChildren.Count; i < imax; ++i)
        {
            Transform t = mChildren[i];
            UpdateItem(t, i);
        }
    }

    public void ScrollToIndex(int myidx)
    {
        // Number of rows that fit in the view; a target within the first screen just resets to the
        // top.
        int viewIndex = Mathf.RoundToInt(mPanel.GetViewSize().y / itemSize);
        Vector3 pos = mPanel.transform.localPosition;
        if(myidx < viewIndex)
        {
            Reset();
            return;
        }

        // Example with view 400, zero softness, itemSize 100 and index 10: offsetY is 800, rows go
        // to -800, -900 and so on, and the first maps back to index 10.
        float offsetY = myidx * itemSize - mPanel.GetViewSize().y / 2.0f - mPanel.clipSoftness.y;
        mPanel.transform.localPosition = new Vector3(pos.x, offsetY, pos.z);
        mPanel.clipOffset = new Vector2(mPanel.clipOffset.x, -offsetY);

        for(int i = 0, imax = mChildren.Count; i < imax; ++i)
        {
            Transform t = mChildren[i];
            t.localPosition = new Vector3(0f, - offsetY - (i * itemSize), 0f);
        }

        // Wraps and culls rows against the new view; since the first pass is over, only rows it
        // moves get the callback.
        WrapContent();
    }

    /// <summary>
    /// Returns the panel to its starting scroll position and restacks the rows from the top.
    /// </summary>
    public void Reset()
    {
        Vector3 pos = mPanel.transform.localPosition;
        mPanel.transform.localPosition = new Vector3(pos.x, 0, pos.z);
        mPanel.clipOffset = new Vector2(mPanel.clipOffset.x, 0);
        ResetChildPositions();
        WrapContent();
    }
}
