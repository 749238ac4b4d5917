/*
 * Draws text into a material's texture. The label and camera are set up, and the capture runs at
 * the end of the frame. The camera's 256x64 image is then copied into the material's main texture
 * before the material is put on the renderer.
 */
using UnityEngine;
using System.Collections;

public class IWTextManager : MonoBehaviour
{
    public Camera TextCamera;
    public UILabel TextLabel;
    
    private static IWTextManager _instance;

    void Awake()
    {
        _instance = this;
    }

    public static IWTextManager Instance { get { return _instance; } }

    /// <summary>
    /// True from RenderText until the capture ends. The label and camera are shared, so a second
    /// call during that time overwrites the first text.
    /// </summary>
    private bool _busy;
    public bool IsBusy() { return this._busy; }

    public void RenderText(string text, int size, Color backColor, Material mat, Renderer r)
    {
        this.TextLabel.text     = text;
        this.TextLabel.fontSize = size;
        this.TextCamera.backgroundColor = backColor;
        
        this._busy = true;
        StartCoroutine(this._RenderText(mat, r));
    }

    IEnumerator _RenderText(Material mat, Renderer r)
    {
        yield return new WaitForEndOfFrame();
        this.DoRenderText(mat, r);
        this._busy = false;
    }

    void DoRenderText(Material mat, Renderer r)
    {
        var rt = RenderTexture.GetTemporary(256, 64);
        this.TextCamera.targetTexture = rt;
        this.TextCamera.Render();
        
        RenderTexture.active = rt;
        // An existing Texture2D is overwritten in place, so everything using it shows the new
        // text.
        var tex = mat.mainTexture as Texture2D;
        if(tex == null)
            tex = new Texture2D(256, 64, TextureFormat.ARGB32, false);
        
        tex.ReadPixels(new Rect(0.0f, 0.0f, 256, 64), 0, 0);
        tex.Apply();
        
        RenderTexture.active              = null;
        this.TextCamera.targetTexture     = null;
        RenderTexture.ReleaseTemporary(rt);
        
        mat.mainTexture = tex;
    
        r.material = mat;
        
        this._busy = false;
    }
}
