/*
 * Turns a UISprite, or a plain object with a collider, into a clickable button. On Awake it finds
 * the sprite and its collider, and adds a collider and click trigger when they are missing.
 * SetEnabled switches the collider on or off and swaps the sprite between its '_on' and '_off'
 * names. Clicks go through OnClickButton to the callback set by SetCallbackSelected, which
 * receives the button itself.
 */
using System;
using UnityEngine;

public class EaSpriteButton : MonoBehaviour {
    protected Action<EaSpriteButton> callbackSelected;
    private BoxCollider boxCollider;
    private UISprite sprite;
    public string spriteBaseName = String.Empty;
    public int Number { get; set; }
    private bool isEnabled = true;

    void Awake()
    {
        this.Initialize();
    }

    protected void Initialize() {
        this.Number = 0;
        if(this.sprite == null)
        {
            this.sprite = this.gameObject.GetComponent<UISprite>();
        }

        if(this.sprite != null)
        {
            //UISpriteの場合
            this.boxCollider = this.sprite.GetComponent<BoxCollider>();

            // The click trigger is wired only when the collider was also missing, so an object
            // that already has a collider gets no click hookup here.
            if(this.boxCollider == null)
            {
                this.boxCollider = this.sprite.gameObject.AddComponent<BoxCollider>();

                this.sprite.autoResizeBoxCollider = true;
                this.sprite.ResizeCollider();


                UIEventTrigger eventTrigger = this.sprite.gameObject.GetComponent<UIEventTrigger>();
                if (eventTrigger == null)
                {
                    eventTrigger = this.sprite.gameObject.AddComponent<UIEventTrigger>();

                    // The delegate finds the method by its name, so renaming OnClickButton would
                    // stop clicks from reaching the callback.
                    EventDelegate eventDel = new EventDelegate(this, "OnClickButton");
                    EventDelegate.Add(eventTrigger.onClick, eventDel);
                }
            }
        }
        else
        {
            //普通のボタン
            this.boxCollider = this.GetComponent<BoxCollider>();
        }


        // Applies the stored state again so that the collider and sprite match it right after
        // setup.
        this.SetEnabled(this.isEnabled);
    }

    public void OnClickButton() {
        if ( this.callbackSelected != null ) {
            this.callbackSelected(this);
        }
    }

    public void SetCallbackSelected(Action<EaSpriteButton> callback) {
        this.callbackSelected = callback;
    }

    public void SetActive(bool _active) {//Buttonに限りActive/Enabledは別だから、ちょっと書いてみた
        this.gameObject.SetActive(_active);
    }

    public virtual void SetEnabled(bool _enable) {
        this.isEnabled = _enable;

        if(this.boxCollider != null)
        {
            if (_enable)
            {
                this.boxCollider.enabled = true;
            }
            else
            {
                this.boxCollider.enabled = false;
            }
        }

        // With base name 'btn', enabled shows 'btn_on' and disabled shows 'btn_off', while an
        // empty base name leaves the sprite unchanged.
        if(this.sprite != null && !String.IsNullOrEmpty(this.spriteBaseName))
        {
            if (_enable)
            {
                this.sprite.spriteName = this.spriteBaseName + "_on";
            }
            else
            {
                this.sprite.spriteName = this.spriteBaseName + "_off";
            }
        }
    }

    /// <summary>
    /// spriteの実サイズに自分のサイズも合わせる
    /// </summary>
    protected void FitSpriteSize()
    {
        if(this.sprite != null)
        {
            // Uses the width and height of the sprite's atlas entry.
            sprite.SetDimensions(sprite.GetAtlasSprite().width, sprite.GetAtlasSprite().height);
        }
    }
}
