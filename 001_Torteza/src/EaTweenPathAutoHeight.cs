/*
 * Rescales the y of every node of each iTweenPath on this object for taller screens. Awake
 * snapshots the original nodes, and RePathPosition always rebuilds from that snapshot, so repeated
 * calls don't compound. It runs from Start unless foriPhone is set, and from
 * SetScaleWithRePosition, the way a new scale or basePositionY takes effect.
 */
using UnityEngine;
using System.Collections;

public class EaTweenPathAutoHeight : MonoBehaviour {

	private float basePositionY;
	public bool foriPhone = true;


#region iPhone5のために変更するもの
	public float scale = 1;
	public ArrayList baseNodePositionList = new ArrayList();
#endregion
	
	public void SetScaleWithRePosition(float _scale)
	{
		scale = _scale;

		RePathPosition();
	}

	public void SetBasePositionY(float y)
	{
		basePositionY = y;
	}

	void Awake()
	{
		SaveBaseNodePositions();
	}

	// Use this for initialization
	void Start () {
		if(foriPhone == true) return;
		
		RePathPosition();
	}
	
	// Update is called once per frame
	void Update () {
	}
	
	/// <summary>
	/// Nodeの初期値を保存する
	/// </summary>
	private void SaveBaseNodePositions()
	{
		baseNodePositionList.Clear ();

		// ゲームオブジェクトにアタッチしたiTweenPathの取得
		iTweenPath[] paths = gameObject.GetComponents<iTweenPath>();
		
		foreach(iTweenPath path in paths)
		{
			// ノードの数だけloop.
			Vector3[] baseNodePosition = new Vector3[path.nodeCount];
			for(int i = 0; i < path.nodeCount; ++i) 
			{
				baseNodePosition[i] = path.nodes[i];
			}
			baseNodePositionList.Add(baseNodePosition);
		}
	}
	
	private void RePathPosition()
	{
		// ゲームオブジェクトにアタッチしたiTweenPathの取得
		iTweenPath[] paths = gameObject.GetComponents<iTweenPath>();
		
#region iPhone5補正
		Gui.LayoutManager layout = Gui.LayoutManager.GetInstance();
		// A 640x1136 screen gives (1136/640)/1.5, about 1.18.
		float basescale = ((float)layout.ScreenHeight/(float)layout.ScreenWidth)/1.5f;
		int arrayCount = 0;
		foreach(iTweenPath path in paths)
		{
			// ノードの数だけloop.
			Vector3 [] baseNodePosition = baseNodePositionList[arrayCount] as Vector3[];
			// Factors grow from 1 towards scale without reaching it: scale 1.5 with 5 nodes gives
			// 1, 1.1, 1.2, 1.3, 1.4.
			float pnscale = (scale - 1) / path.nodeCount;
			for(int i = 0; i < path.nodeCount; ++i) 
			{
				float nowscale = 1 + (pnscale * i);
				Vector3 nowPosition = baseNodePosition[i];
				nowPosition.y = nowPosition.y * basescale * nowscale;
				nowPosition.y += basePositionY;
				path.nodes[i] = nowPosition;
			}
			arrayCount++;
		}
#endregion
	}
}
