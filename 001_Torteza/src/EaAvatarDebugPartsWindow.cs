/*
 * Debug window for trying avatar part and model IDs on the equip preview. Open stores the
 * categories, attach positions and avatar data, lays out the fixed parts-ID input, and builds one
 * model-ID input row per attach position. Each row is mapped to the category and position it
 * edits. The load and remove callbacks then read those maps and push changes to the
 * AvatarEquipPreview singleton. Close drops the avatar reference and hides the window.
 */
using UnityEngine;
using System.Collections.Generic;

public class EaAvatarDebugPartsWindow : MonoBehaviour
{
	/// <summary>
	/// Vertical step between model-ID rows, and the default y of the first row when the parts-ID
	/// input sits above them.
	/// </summary>
	private const float DEFAULT_MODEL_INPUT_Y = -60f;
	public UILabel titleLabel;
	public UISprite bgSprite;
	public GameObject buttonGroupObj;
	public GameObject removeObj;

	public EaAvatarDebugPartsInput partsIdInput;
	private List<EaAvatarDebugPartsInput> partsInputList = new List<EaAvatarDebugPartsInput>();
	private List<EaAvatarDebugPartsInput> modelInputList = new List<EaAvatarDebugPartsInput>();
	/// <summary>
	/// Map each generated model-ID row to the category and attach position it edits;
	/// RemakeModelInput fills them and OnLoadModel reads them.
	/// </summary>
	private Dictionary<EaAvatarDebugPartsInput, AvatarInfo.PartsCategory> modelCategoryDictionary = new Dictionary<EaAvatarDebugPartsInput, AvatarInfo.PartsCategory>();
	private Dictionary<EaAvatarDebugPartsInput, AvatarInfo.AttachPosition> modelAttachDictionary = new Dictionary<EaAvatarDebugPartsInput, AvatarInfo.AttachPosition>();

	protected AvatarObject avatarObj;
	protected AvatarInfo avatarInfo;
	protected AvatarInfo.PartsCategory[] categorys;
	protected AvatarInfo.AttachPosition[] positions;
	protected bool isOpened = false;
	/// <summary>
	/// Y of the first model-ID row: 0 for weapon categories, where the parts-ID input is hidden,
	/// otherwise DEFAULT_MODEL_INPUT_Y.
	/// </summary>
	private float modelInputBaseY;
	private Vector3 bgDefaultScale = Vector3.one;

	private void Start()
	{
		StartWindow();
	}

	protected void StartWindow()
	{
		if (bgSprite != null)
		{
			// The scale is captured once here so UpdateBgScale always grows from the same base and
			// repeated opens do not compound.
			bgDefaultScale = bgSprite.transform.localScale;
		}
		// The window stays hidden until Open activates it.
		gameObject.SetActive(false);
		isOpened = false;
    }
	
	public virtual void Open(AvatarInfo.PartsCategory _category, AvatarInfo.AttachPosition[] _positions, AvatarInfo _avatarInfo, bool isUseDefaultTitle = true)
    {
		// A single category is wrapped in a one-element array, so the array overload handles both
		// cases.
		Open(new AvatarInfo.PartsCategory[] { _category }, _positions, _avatarInfo, isUseDefaultTitle);
    }
	public void Open(AvatarInfo.PartsCategory[] _categorys, AvatarInfo.AttachPosition[] _positions, AvatarInfo _avatarInfo, bool isUseDefaultTitle = true)
    {
        if (isUseDefaultTitle)
        {
			// The title uses only the first category, even when several are passed.
			titleLabel.text = AvatarInfo.GetPartsCategoryName(_categorys[0]) + " 設定";
        }
        
        int positionsLength = 0;
        if (_positions != null)
        {
            positionsLength = _positions.Length;
        }
        
        gameObject.SetActive(true);
        // The avatar object is fetched from the preview singleton on every open, and Close clears
        // it again.
        avatarObj = AvatarEquipPreview.GetInstance().GetAvatarObject();
        avatarInfo = _avatarInfo;
        categorys = _categorys;
        positions = _positions;

		modelInputBaseY = DEFAULT_MODEL_INPUT_Y;
		if (removeObj != null)
		{
			removeObj.SetActive(true);
		}
		// The layout depends on the first category. Weapons have no parts-ID input, so model rows
		// start at y 0. Face categories keep the ID input but hide the remove button.
		switch(_categorys[0])
		{
		case AvatarInfo.PartsCategory.WeaponMain:
		case AvatarInfo.PartsCategory.WeaponSub:
			modelInputBaseY = 0f;
			partsIdInput.SetVisible(false);
			break;

		case AvatarInfo.PartsCategory.FaceUp:
		case AvatarInfo.PartsCategory.FaceDown:
			partsIdInput.SetVisible(true);
			removeObj.SetActive(false);
			break;

		default:
			partsIdInput.SetVisible(true);
			break;
		}

        if (partsIdInput != null)
        {
            partsIdInput.Clear();
            partsIdInput.callbackSubmit = OnSubmitPartsId;
            // OnLoadParts reads element 0 of this list, so the parts-ID input must be added here
            // before any load.
            partsInputList.Add(partsIdInput);
        }

        //モデルIDのフォーム生成
        RemakeModelInput(positions);

        isOpened = true;
    }

    public void Close()
    {
        avatarObj = null;
        gameObject.SetActive(false);
        isOpened = false;
    }
    public bool IsClosed()
    {
        if (isOpened)
        {
            return false;
        }
        return true;
    }

    public void OnSubmitPartsId(EaAvatarDebugPartsInput input)
    {
    }
    public void OnSubmitModelId(EaAvatarDebugPartsInput input)
    {
    }

    public void OnLoadParts()
    {
        // Uses the first category and the first attach position only, so positions must hold at
        // least one entry.
        EaAvatarDebugPartsInput input = partsInputList[0];
        AvatarEquipPreview.GetInstance().AddParts(categorys[0],input.GetID(), positions[0]);
    }
    public void OnLoadModel(EaAvatarDebugPartsInput input)
    {
        // Both lookups throw if the input was not registered by RemakeModelInput.
        AvatarInfo.PartsCategory category = modelCategoryDictionary[input];
        AvatarInfo.AttachPosition position = modelAttachDictionary[input];

		AvatarInfo.PartsInfo current = avatarInfo.FindPartsOneByCategory(category);

		AvatarInfo.PartsInfo parts;

		// With no existing part in this category, a new part is built that holds just this one
		// model.
		if (current == null)
		{
			parts = new AvatarInfo.PartsInfo();
			parts.Category = category;
			AvatarInfo.ModelInfo model = new AvatarInfo.ModelInfo();
			model.Position = position;
			model.ModelId = input.GetID();
			parts.ModelInfoList.Add (model);
		}
		else
		{
			parts = new AvatarInfo.PartsInfo(current);
			AvatarInfo.ModelInfo model = parts.FindModelOne(position);
			if (model != null)
			{
				// Any model already at this position is removed first, so the position ends up
				// with exactly one model.
				parts.RemoveModel(position);
			}
			model = new AvatarInfo.ModelInfo();
			model.Position = position;
			model.ModelId = input.GetID();
			parts.ModelInfoList.Add (model);
		}

		// For upper and lower body, the same ID also becomes the skin texture number of that half.
		switch(category)
		{
		case AvatarInfo.PartsCategory.BodyUpper:
			parts.SkinUpTextureNumber = input.GetID();
			break;
			
		case AvatarInfo.PartsCategory.BodyLower:
			parts.SkinLowTextureNumber = input.GetID();
			break;

		default:
			break;
		}

		AvatarEquipPreview.GetInstance().UpdateParts(parts);
    }

	public void OnClose()
	{
		Close();
    }

	public void OnRemove()
    {
		// Removes every part of the first category from the preview. A null result removes
		// nothing.
		AvatarInfo.PartsInfo[] list = avatarInfo.FindPartsInfo(categorys[0]);
		if (list != null)
		{
			foreach(AvatarInfo.PartsInfo one in list)
			{
				AvatarEquipPreview.GetInstance().RemoveParts(one);
			}
		}
    }

	private void RemakeModelInput(AvatarInfo.AttachPosition[] _positions)
	{
		foreach(EaAvatarDebugPartsInput ipnut in modelInputList)
		{
			// Each row's parent object is destroyed, so the whole instantiated row goes away, not
			// only the input component.
			GameObject.Destroy(ipnut.transform.parent.gameObject);
		}
		modelInputList.Clear();
		modelCategoryDictionary.Clear();
		modelAttachDictionary.Clear();

		// With null positions, the old rows are cleared but the button group and background keep
		// their last layout.
		if (_positions == null)
		{
			return;
		}
		int max = _positions.Length;

		Transform parentTransform = transform;
		// Rows go under the child UIPanel when there is one, otherwise under this window.
		UIPanel panel = GetComponentInChildren<UIPanel>();
		if (panel != null)
		{
			parentTransform = panel.transform;
		}

		// Rows step down by 60 from the base; with base -60 and three positions they land at -60,
		// -120 and -180.
		float modelY = modelInputBaseY;
		for (int index=0; index<max; ++index)
        {
			GameObject inputObj = GameObject.Instantiate(Resources.Load ("prefabs/avatar/debug/AvatarDebugModelInput")) as GameObject;
            inputObj.transform.parent = parentTransform;
            inputObj.transform.localPosition = new Vector3(0f, modelY, 0f);
            inputObj.transform.localScale = Vector3.one;

			EaAvatarDebugPartsInput input = inputObj.GetComponentInChildren<EaAvatarDebugPartsInput>();
            if (input != null)
            {
                string label = AvatarInfo.GetAttachPositionName(_positions[index]) + " モデルID指定";
				input.Clear();
	           	input.SetLabel(label);
               	input.callbackSubmit = OnSubmitModelId;
               	input.callbackLoad = OnLoadModel;
               	modelInputList.Add(input);

				AvatarInfo.PartsCategory setCategory;
				// Positions beyond the category count fall back to the first category; with one
				// category and three positions, all three rows use it.
				if (index >= categorys.Length)
				{
					setCategory = categorys[0];
				}
				else
				{
					setCategory = categorys[index];
				}
				modelCategoryDictionary.Add(input, setCategory);
				modelAttachDictionary.Add(input, _positions[index]);
			}

			modelY += EaAvatarDebugPartsWindow.DEFAULT_MODEL_INPUT_Y;
        }

		if (buttonGroupObj != null)
		{
			// The button group sits 60 below per row, e.g. -180 for three rows, regardless of
			// modelInputBaseY.
			buttonGroupObj.transform.localPosition = new Vector3(0f, (float)(max * -60), 0f);
		}

		UpdateBgScale(bgDefaultScale, max);
    }

	// モデル増加に合わせて背景スプライトの大きさを変更する
	protected virtual void UpdateBgScale(Vector3 defaultScale, int modelMax)
	{
		if (bgSprite != null)
		{
            // Each model row adds 0.45 to the y scale of the captured default, so three rows add
            // 1.35.
            Vector3 newScale = bgDefaultScale;
			newScale.y += 0.45f * modelMax;
            bgSprite.gameObject.transform.localScale = newScale;
		}
	}
}
