/*
 * Plays a looping zoom through six text models. Each frame draws the current text and the next two
 * nested inside it, shrunk, rotated and offset, and enlarges the current one until the next
 * reaches the identity pose the current one started from. Update steps through the m_TextInfo
 * table: it waits out each entry's display time, then advances a size clock and a position clock
 * until both reach the transition time. Render eases those clocks with GetSmoothedTime, builds a
 * parent matrix with GetPrevMatrix and chains each following entry's GetMatrix onto it.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using Demo360;
  
public class CZoomTextScene : CScene
{
	int m_nTextIdx;
	float m_fDisplayTime;	// 文字が留まっている合計時間
	float m_fSmoothTime;	// 平滑化された時刻
	float m_fPositionTime;	// 位置計算時刻
	CCamera m_Camera;
	Vector4 m_BackColor;	// 背景色
	Vector4 m_TextColor;	// 文字色

	Model[] m_TextMesh = new Model[ 6 ];

	// 各アニメーションの情報
	struct TextInfo
	{
		public float m_fScale;			// 文字の大きさ
		public float m_fRotation;		// 文字の傾き
		public Vector3 m_Position;		// 文字の位置
		public float m_fDisplayTime;	// アニメーション開始から次の文字になるまでの停留時間
		public float m_fTransitionTime;	// 次の文字に遷移する時間
		
		public TextInfo( float display_time, float trans_time, Vector3 pos, float scale, float rot)
		{
			m_fScale = scale;
			m_Position = pos;
			m_fRotation = rot;
			m_fDisplayTime = display_time;
			m_fTransitionTime = trans_time;
		}
		
		// この文字のワールド行列を返す
		public Matrix GetMatrix()
		{
			Matrix trans = Matrix.CreateTranslation( m_Position );
			Matrix rot = Matrix.CreateRotationZ( MathHelper.ToRadians( m_fRotation ) );
			Matrix scale = Matrix.CreateScale( m_fScale );
			return rot * scale * trans;
		}
		
		// 次の文字遷移時の一つ前のワールド行列を返す
		public Matrix GetPrevMatrix( TextInfo next_info, float time, float pos_time )
		{
			// 時刻から現在の文字の行列を計算する
			float s = 1.0f + ( 1.0f / next_info.m_fScale - 1.0f ) / next_info.m_fTransitionTime * time;
			// The receiver's own fields are never read; only next_info shapes the result. Over the
			// transition the scale grows linearly from 1 to 1 / next scale (a next scale of 0.03
			// ends at about 33.3). Rotation and translation move linearly toward the negation of
			// the next entry's rotation and position.
			float r = -next_info.m_fRotation / next_info.m_fTransitionTime * pos_time;
			Vector3 p = -next_info.m_Position / next_info.m_fTransitionTime * pos_time;
			p = Vector3.Transform( p, Matrix.CreateRotationZ( MathHelper.ToRadians( r ) ) );
			Matrix temp_scale = Matrix.CreateScale( s );
			Matrix temp_trans = Matrix.CreateTranslation( p );
			Matrix temp_rot = Matrix.CreateRotationZ( MathHelper.ToRadians( r ) );
			// At time = pos_time = transition time, this matrix exactly undoes
			// next_info.GetMatrix(): the next text's rotation, scale and offset cancel. The child
			// drawn with GetMatrix() * this therefore ends at identity, the pose the next entry
			// starts from at time zero, which makes the hand-off seamless.
			return temp_rot * temp_trans * temp_scale;
		}
	}
	// アニメーションテーブル
	static TextInfo[] m_TextInfo = new TextInfo[]
	{
		// 初期状態
		new TextInfo(    3.0f, 4.75f, new Vector3(     0,    0, 0 ), 1.00f,   0 ),
		// 1
		new TextInfo(    0.0f, 4.75f, new Vector3(  -264,  -84, 0 ), 0.03f, -22 ),
		// 2
		new TextInfo(    0.0f, 4.75f, new Vector3(   620,  -35, 0 ), 0.09f, 180 ),
		new TextInfo(    0.0f, 4.75f, new Vector3(   540,   50, 0 ), 0.03f,  90 ),
		new TextInfo(    1.0f, 4.75f, new Vector3(    50, -150, 0 ), 0.10f, 270 ),
		new TextInfo(    2.0f, 4.75f, new Vector3(   200,  180, 0 ), 0.10f, 180 ),
		// 終了
		new TextInfo( 1000.0f, 4.75f, new Vector3(   200,  180, 0 ), 0.01f, 180 ),
	};
	
	
// 関数
	// コンストラクタ
	public CZoomTextScene()
	{
		// カメラの設定
		m_Camera = new CCamera();
		m_Camera.Focus = new Vector3( 0, 0, 0 );
		m_Camera.Position = new Vector3( 0, 0, 1450 );
		// モデルの読み込み
		for( int i = 0; i < m_TextMesh.Length; i ++ )
		{
			m_TextMesh[ i ] = m_ContentManager.Load<Model>( "Media\\Models\\ZoomText\\zoom_text" + ( i + 1 ) );
		}
		// 初期位置
		SetCurrentText( 0 );
		
		// 色の初期化
		m_BackColor = new Vector4( 0.61960787f, 0.77254902f, 0.3137255f, 1 );
		m_TextColor = new Vector4( 1, 1, 1, 1 );
	}
	// スタート時の処理
	override public void Start()
	{
		base.Start();
		// サンプル説明表示
		CFramework.Overlay.Visible = true;
	}
	// デストラクタ
	~CZoomTextScene()
	{
		m_Camera.Dispose();
		m_Camera = null;
		// モデルの解放
		for( int i = 0; i < m_TextMesh.Length; i ++ )
		{
			m_TextMesh[ i ] = null;
		}
	}
	// 描画
	override public void Render()
	{
		// 現在のカメラを設定する
		CCamera.SetCurrentCamera( m_Camera );
		// クリア色で画面を初期化
		CFramework.GraphicsDevice.Clear( ClearOptions.Target | ClearOptions.DepthBuffer, m_BackColor, 1, 0 );
		// カリング
		CFramework.GraphicsDevice.RenderState.CullMode = CullMode.None;
		// Zバッファ
		CFramework.GraphicsDevice.RenderState.DepthBufferEnable = true;

		// すべてのアニメーションが終了したら、
		// これ以上処理を行わない設定にしておく
		Matrix mtx;
		// Compared against the mesh count, not the table. At the final entry (index 6),
		// GetPrevMatrix would read m_TextInfo[7], past the end, so identity is used instead and
		// DrawText then draws nothing for that index.
		if( m_nTextIdx >= m_TextMesh.Length )
		{
			mtx = Matrix.Identity;
		}
		else
		{
			// 一番目のオブジェクトの位置を求める
			float pos_time = GetSmoothedTime( m_fPositionTime );
			float time = GetSmoothedTime( m_fSmoothTime );
			// The size clock drives scale, the position clock rotation and translation.
			mtx = m_TextInfo[ m_nTextIdx ].GetPrevMatrix( m_TextInfo[ m_nTextIdx + 1 ], time, pos_time );
		}
		// 現在の文字を表示
		DrawText( m_nTextIdx, mtx, m_TextColor );
		if( m_nTextIdx < m_TextInfo.Length - 1 )
		{
			mtx = m_TextInfo[ m_nTextIdx + 1 ].GetMatrix() * mtx;
			DrawText( m_nTextIdx + 1, mtx, m_TextColor );
		}
		if( m_nTextIdx < m_TextInfo.Length - 2 )
		{
			mtx = m_TextInfo[ m_nTextIdx + 2 ].GetMatrix() * mtx;
			DrawText( m_nTextIdx + 2, mtx, m_TextColor );
		}

		base.Render();
	}

	//
	//	文字を描画する
	//	model_idx : 描画するモデル番号
	//	model_mtx : モデルにかけるワールド行列
	//	color     : 描画色
	//
	void DrawText( int model_idx, Matrix model_mtx, Vector4 color )
	{
		if( model_idx < m_TextMesh.Length )
		{
			Model model = m_TextMesh[ model_idx ];
			CCamera camera = CCamera.GetActiveCamera();
			foreach( ModelMesh mesh in model.Meshes )
			{
				// The foreach casts every effect to BasicEffect, so a mesh using another effect
				// type throws InvalidCastException here.
				foreach( BasicEffect effect in mesh.Effects )
				{
					effect.DiffuseColor = new Vector3( color.X, color.Y, color.Z );
					effect.TextureEnabled = false;
					effect.View = camera.ViewMtx;
					effect.Projection = camera.ProjectionMtx;
					effect.World = model_mtx;
				}

				mesh.Draw();
			}
		}		
	}
	
	//
	//	更新処理
	//	time : 前フレームからの経過時間 [ s ]
	//
	override public void Update( float time )
	{
		base.Update( time );
		
		float trans_time = m_TextInfo[ m_nTextIdx ].m_fTransitionTime;
		
		if( m_fDisplayTime < m_TextInfo[ m_nTextIdx ].m_fDisplayTime )	// 一文字停留する時間。一文字目は、余計な時間にならないように停留時間と遷移時間を合わせた値を与える
		{
			m_fDisplayTime += time;
		}
		else if( m_fSmoothTime < trans_time || m_fPositionTime < trans_time )	// 次の文字への遷移時間
		{
			// At 1.8 and 0.9 times real time, a 4.75 s transition takes about 2.64 s on the size
			// clock and 5.28 s on the position clock. Both clocks are clamped so they stop exactly
			// at trans_time.
			m_fSmoothTime += 1.8f * time;	// 大きさ計算時刻
			m_fPositionTime += 0.9f * time;	// 位置計算時刻
			if( m_fSmoothTime > trans_time )
			{
				m_fSmoothTime = trans_time;
			}
			if( m_fPositionTime > trans_time )
			{
				m_fPositionTime = trans_time;
			}
		}
		
		if( m_fSmoothTime >= trans_time && m_fPositionTime >= trans_time )	// 遷移終了
		{
			// 最後の文字になったら、初期状態に戻る
			if( m_nTextIdx >= ( m_TextInfo.Length - 1 ) )
			{
				// Set to -1 so the +1 below restarts at entry 0. The final entry has a 1000 s
				// display time and no model, so the screen shows only the background that long
				// before the loop restarts.
				m_nTextIdx = -1;
			}
			SetCurrentText( m_nTextIdx + 1 );
		}
	}
	
	//
	//	演算処理
	//	time : 変形後の処理の経過時間。0 から m_fTransitionTime までの値
	//
	float GetSmoothedTime( float time )
	{
		float s = time / m_TextInfo[ m_nTextIdx ].m_fTransitionTime;
		float ss = (float)Math.Sin( MathHelper.ToRadians( -90.0f + 180.0f * s ) );
		// Maps the sine from -1..1 to 0..1, giving an ease-in-out: s = 0.25 gives sin(-45°) ≈
		// -0.707 and then 0.146, s = 0.5 gives 0.5, and s = 1 gives 1.
		ss = ( ss + 1.0f ) * 0.5f;
		return m_TextInfo[ m_nTextIdx ].m_fTransitionTime * ss;
	}
	//
	//	現在の文字を設定する
	//
	void SetCurrentText( int text_idx )
	{
		m_nTextIdx = text_idx;
		m_fDisplayTime = 0;
		m_fSmoothTime = 0;
		m_fPositionTime = 0;
	}
}
