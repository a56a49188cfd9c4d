/*
 * Lays the non-null labels out in a row in array order, each placed marginWidth after the previous
 * label's width, with the row's start set by alingn relative to x = 0. Awake collects the labels
 * and their summed width, and Start does the first layout. Update redoes it whenever the summed
 * width differs from the last laid-out total.
 */
using UnityEngine;
using System.Collections.Generic;

public class EaNGUILabelSet : MonoBehaviour
{
	public enum Align
	{
		Left,
		Center,
		Right,
	}

	public UILabel[] labels;


    // ラベル間のマージン水平Ver.
    public float marginWidth;
    public float marginHeight;

    // UILabelのリスト
    private List<UILabel> labelList = new List<UILabel>();
	public Align alingn = Align.Center;

	private int oldLabelWidth;

	
	void Awake()
	{
		oldLabelWidth = 0;
		foreach( UILabel label in labels )
		{
			if(label != null)
			{
				oldLabelWidth += label.width;
				labelList.Add(label);
			}
		}
	}
	
	// Use this for initialization
	void Start () 
	{
		UpdatePosition();
	}
	
	// Update is called once per frame
	void Update () 
	{
		int width = 0;
		foreach( UILabel label in labels )
		{
			if(label != null)
			{
				width += label.width;
			}
		}
		
		if( width != oldLabelWidth )
		{
			UpdatePosition();
		}
	}
	
	private void UpdatePosition()
	{
		if( labelList.Count <= 0 )
		{
			return;
		}
		
		// 幅の計算
		int wholeWidth = 0;
		foreach( UILabel label in labelList ) 
		{
			wholeWidth += label.width;
		}
		
		float x = 0.0f;
		switch( alingn )
		{
		case Align.Left:
			x = 0.0f;
			break;
		
		case Align.Center:
			// Integer division truncates before negating: widths 100 and 51 give wholeWidth 151
			// and a start x of -75.
			x = -wholeWidth / 2;
			break;
		
		case Align.Right:
			x = -wholeWidth;
			break;
		
		default:
			break;
		}
		
		// 座標の計算
		Vector3 position;
		foreach( UILabel label in labelList ) 
		{
			position = label.gameObject.transform.localPosition;
			position.x = x;
			label.gameObject.transform.localPosition = position;
			x += (label.width + marginWidth);
		}
		oldLabelWidth = wholeWidth;
	}
}
