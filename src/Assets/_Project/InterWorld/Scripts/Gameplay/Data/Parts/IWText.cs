/*
 * A text asset that saves its string, font size, background colour and scale as a four-item list
 * and leaves the drawing to a shared text manager. Deserializing applies the scale at once and
 * sets a pending flag. Each frame, Update retries the render until the manager exists, a base
 * material is set and the manager is not busy. It then clears the flag and passes the manager a
 * private copy of the base material and this object's renderer.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

[ExecuteInEditMode]
public class IWText : IWAsset
{
    public string Text = "IWText";
    public int FontSize = 24;
    public float Scale = 1.0f;
    public Color BackColor;
    public Material BaseMaterial;

    private     bool        _update;
    private     Material    _mat;
    /// <summary>
    /// Local scale captured in Awake; Scale is always applied relative to this value.
    /// </summary>
    private     Vector3     _scale;

    void Awake()
    {
        this._scale = this.Transf.localScale;
    }

    public Material Mat { get { return this._mat; } }

    public override void DeSerializeCustom(object custom)
    {
        var ser = custom as IList;

        Text     = ser[0] as String;
        FontSize = Convert.ToInt32(ser[1]);

        var backc = ser[2] as IList;
        this.BackColor.r = (float) Convert.ToDouble(backc[0]);
        this.BackColor.g = (float) Convert.ToDouble(backc[1]);
        this.BackColor.b = (float) Convert.ToDouble(backc[2]);
        this.BackColor.a = (float) Convert.ToDouble(backc[3]);

        this.Scale = (float) Convert.ToDouble(ser[3]);
        // Multiplying the captured scale rather than the current one keeps repeated loads from
        // compounding: a base of 1 with Scale 2 gives 2 every time, not 4.
        var scale  = this._scale * this.Scale;

        this.Transf.localScale = scale;

        this._update = true;
    }

    public override object SerializeCustom()
    {
        // The item order must match the order DeSerializeCustom reads.
        return new List<object>
        {
            this.Text,
            this.FontSize,
            new List<float>
            {
                this.BackColor.r,
                this.BackColor.g,
                this.BackColor.b,
                this.BackColor.a
            },
            this.Scale
        };
    }

    protected virtual void Update()
    {
        if(this._update)
            this.UpdateText();
    }

    void UpdateText()
    {
        if(!this._update)
            return;

        if(IWTextManager.Instance == null)
            return;

        if(this.BaseMaterial == null)
            return;

        var textm = IWTextManager.Instance;

        // Returning here leaves the flag set, so the render is tried again next frame.
        if(textm.IsBusy())
            return;

        this._update = false;

        // The copy is made once and reused by later renders, starting with no main texture.
        if(this._mat == null)
            this._mat = new Material(this.BaseMaterial) { mainTexture = null };

        textm.RenderText(this.Text, this.FontSize, this.BackColor, this._mat, this.renderer);
    }
}
