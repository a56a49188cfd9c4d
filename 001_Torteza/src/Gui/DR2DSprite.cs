using UnityEngine;

namespace Gui
{
/// <summary>
/// DR2DSprite
/// A rectangle drawing part of a texture: SetUV gives its pixel position, SetWH its size.
/// DRLayer2D draws the sprites in GL quads, batched by texture.
/// </summary>
public class DR2DSprite : DR2DRectObject
{
	protected Texture	m_Texture;		//texture
	protected int		m_U;			//left edge on the texture (pixels)
	protected int		m_V;			//top edge on the texture (pixels)

	//texture coordinates, in the order of m_HierarchicalPoint: top left, bottom left, bottom right, top right
	protected Vector2[] m_HierarchicalUV = new Vector2[4];

	//====================================
	//constructor
	//====================================
	public DR2DSprite(){}

	//texture (the sprite is drawn only while it has one)
	public override Texture Texture
	{
		get{return m_Texture;}
		set{
			if(m_Texture == value)return;
			m_Texture = value;
			m_RenderType = (value != null) ? DRLayer2D.RENDER_TYPE_QUADS_TEXTURE_CULLOFF : DRLayer2D.RENDER_TYPE_NON;
			flag_update(UPDATE_FLAG_TEXTURE);
		}
	}

	//position on the texture (pixels)
	public void SetUV(int u, int v)
	{
		if(m_U == u && m_V == v)return;
		m_U = u;
		m_V = v;
		flag_update(UPDATE_FLAG_TEXTURE);
	}

	//drawing colour (alpha with the parents')
	public Color GetColor()
	{
		return new Color(1.0f, 1.0f, 1.0f, m_HierarchicalAlph);
	}

	//translucent sprites go to the alpha list
	public override bool isTransparent()
	{
		return m_HierarchicalAlph < 1.0f;
	}

	//texture coordinates for drawing
	public override void calculateTexturePos()
	{
		// The size comes from w/h, which SetWH changes without raising the texture flag, so the
		// coordinates are worked out on every call.
		if(m_Texture != null && m_Texture.width > 0 && m_Texture.height > 0){
			float texW = m_Texture.width;
			float texH = m_Texture.height;
			float left = m_U / texW;
			float right = (m_U + m_Width) / texW;
			// Pixel rows count from the top, texture coordinates from the bottom.
			float top = 1.0f - m_V / texH;
			float bottom = 1.0f - (m_V + m_Height) / texH;

			m_HierarchicalUV[0] = new Vector2(left, top);
			m_HierarchicalUV[1] = new Vector2(left, bottom);
			m_HierarchicalUV[2] = new Vector2(right, bottom);
			m_HierarchicalUV[3] = new Vector2(right, top);
		}
		m_Update_flag &= ~(UPDATE_FLAG_TEXTURE);
	}

	//drawing (DRLayer2D calls it inside GL.Begin(GL.QUADS))
	public override void DrawRender()
	{
		for(int i = 0; i < 4; i++){
			GL.TexCoord2(m_HierarchicalUV[i].x, m_HierarchicalUV[i].y);
			GL.Vertex(m_HierarchicalPoint[i]);
		}
	}
}

}
