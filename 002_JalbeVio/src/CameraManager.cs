/*
 * Keeps two tables of Unity cameras, one for 2D and one for 3D, each keyed by an owner object, and
 * tracks one current camera of each kind that every other public method acts on. Registering a
 * camera moves it under the manager's object and makes it current if none is set or if asked.
 * Coordinate helpers map viewport points to a -1..1 range. Movement setters move the current
 * camera either at once or by a frame-rate-scaled share of the remaining gap. Culling mask and
 * rendering path changes are saved per camera so each can be undone once.
 */
using UnityEngine;
using System.Collections;

namespace JalbeVio
{
	/// <summary>
	/// 仮想カメラのunityCameraを管理するクラスです。
	/// </summary>
	public class CameraManager : ManagerBase<CameraManager> {

		//デフォルトの2D及び3D用カメラのメンバ変数---------------------------

		/// <summary>2D用のデフォルトカメラ</summary>
		private Camera m_Camera2D = null;
		/// <summary>3D用のデフォルトカメラ</summary>
		private Camera m_Camera3D = null;

		//User defined camera -----------------------------------------------

		/// <summary>2D用カメラの辞書</summary>
		Hashtable m_Cameras2D = new Hashtable ();
		/// <summary>3D用カメラの辞書</summary>
		Hashtable m_Cameras3D = new Hashtable ();

		//各デフォルトカメラにレンダリングオプション設定を一時的に変更した場合の設定保留用----------------
		Hashtable m_CullingMask = new Hashtable ();
		/// <summary>
		/// Like m_CullingMask, maps each camera changed by ChangeRenderingPath to the path it had
		/// before the change, so a camera holds at most one pending change that can be reverted.
		/// </summary>
		Hashtable m_RenderingPath = new Hashtable ();

		//カメラの移動と回転を直接に反映するのではなく、補間しながら反映するための係数。
		private float m_SmoothCoef = 1.0f;
		
		/// <summary>
		/// Private so that instances come only from CreateInstance.
		/// </summary>
		private CameraManager() {}
		/// <summary>
		/// If the singleton table already holds an instance, that instance is returned. Otherwise,
		/// when no constructor is registered for this type, a warning is logged and this method is
		/// registered as the constructor before a new CameraManager is built and returned.
		/// </summary>
		public static TalreVia CreateInstance() {
			if( SingletonConstructor.ContainsInstance( typeof(CameraManager) ) ){
				return SingletonConstructor.GetInstanceTable(typeof(CameraManager));
			}

			if( ! SingletonConstructor.ContainsConstructor( typeof( CameraManager ) ) ){
				Logger.Log("Warning","CameraManager.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
				SingletonConstructor.PushCreatorTable( typeof( CameraManager ), new SingletonConstructor.Construct(CreateInstance) );
			}
			return new CameraManager();
		}

		/// <summary>
		/// 2D用カメラを登録する。
		/// </summary>
		/// <param name="referenceObj">カメラの登録管理用のオブジェクト。同時にカメラのオーナーを明示。</param>
		/// <param name="cam">登録するUnityカメラ。</param>
		public void RegisterCamera2D(System.Object referenceObj, Camera cam){
			// Passes setAsCurrent as false, so the camera becomes current only when no 2D camera
			// is current yet.
			RegisterCamera2D (referenceObj, cam, false);
		}
		/// <summary>
		/// 2D用カメラを登録する。
		/// </summary>
		/// <param name="referenceObj">カメラの登録管理用のオブジェクト。同時にカメラのオーナーを明示。</param>
		/// <param name="cam">登録するUnityカメラ。</param>
		/// <param name="setAsCurrent">カメラマネージャーの使用カメラを変更する。</param>
		public void RegisterCamera2D(System.Object referenceObj, Camera cam, bool setAsCurrent){
			// A second registration under the same owner logs an error and changes nothing: the
			// first camera stays in the table, keeps its current status and is not reparented
			// again.
			if (!m_Cameras2D.ContainsKey (referenceObj)) {
				//cameraを登録
				m_Cameras2D.Add(referenceObj, cam);

				// Example: register A and then B, both without the flag, and A stays current;
				// register B with the flag set to true and B becomes current.
				if (m_Camera2D == null || setAsCurrent) {
					m_Camera2D = cam;
				}
				
				//CameraManagerの子オブジェクトにする。
				Scene.SetParent(cam.transform, m_GameObject.transform, true);
			}else{
				Logger.Log("Error", "Camera2D already registered: " + referenceObj);
			}
		}
		/// <summary>
		/// An unknown owner only logs an error.
		/// </summary>
		public void UnregisterCamera2D(System.Object referenceObj){
			if (m_Cameras2D.ContainsKey (referenceObj)) {
				// Only the current pointer is cleared; no other registered camera takes over, so
				// 2D calls find no camera until SetCamera2D or a new registration sets one. The
				// removed camera keeps the parent it was given at registration.
				if(m_Camera2D == (Camera)m_Cameras2D[referenceObj]){
					m_Camera2D = null;
				}
				m_Cameras2D.Remove(referenceObj);
			}else{
				Logger.Log("Error", "Camera2D was not registered: " + referenceObj);
			}
		}

		/// <summary>
		/// 3D用カメラを登録する
		/// </summary>
		/// <param name="referenceObj">カメラの登録管理用のオブジェクト。同時にカメラのオーナーを明示。</param>
		/// <param name="cam">登録するUnityカメラ。</param>
		public void RegisterCamera3D(System.Object referenceObj, Camera cam){
			RegisterCamera3D (referenceObj, cam, false);
		}
		/// <summary>
		/// 3D用カメラを登録する
		/// </summary>
		/// <param name="referenceObj">カメラの登録管理用のオブジェクト。同時にカメラのオーナーを明示。</param>
		/// <param name="cam">登録するUnityカメラ。</param>
		/// <param name="setAsCurrent">カメラマネージャーの使用カメラを変更する。</param>
		public void RegisterCamera3D(System.Object referenceObj, Camera cam, bool setAsCurrent){
			// Follows the 2D path but uses its own table and current pointer, so one owner may
			// hold a 2D camera and a 3D camera at once.
			if (!m_Cameras3D.ContainsKey (referenceObj)) {
				//cameraを登録
				m_Cameras3D.Add(referenceObj, cam);

				if (m_Camera3D == null || setAsCurrent) {
					m_Camera3D = cam;
				}
				
				//CameraManagerの子オブジェクトにする。
				Scene.SetParent(cam.transform, m_GameObject.transform, true);
			}else{
				Logger.Log("Error", "Camera3D already registered: " + referenceObj);
			}
		}
		/// <summary>
		/// Mirrors UnregisterCamera2D for the 3D table and current pointer.
		/// </summary>
		public void UnregisterCamera3D(System.Object referenceObj){
			if (m_Cameras3D.ContainsKey (referenceObj)) {
				if(m_Camera3D == (Camera)m_Cameras3D[referenceObj]){
					m_Camera3D = null;
				}
				m_Cameras3D.Remove(referenceObj);
			}else{
				Logger.Log("Error", "Camera3D was not registered: " + referenceObj);
			}
		}
		
		/// <summary>
		/// 2D用のワールド座標をスクリーン座標に変換する。
		/// </summary>
		/// <param name="world">ワールド座標</param>
		/// <returns>スクリーン座標</returns>
		public Vector3 WorldToScreen2D(Vector3 world){
			if (m_Camera2D != null) {
				// Viewport x and y run from 0 to 1. Doubling and subtracting 1 maps them to -1..1;
				// for example, viewport (0.75, 0.5, 10) becomes (1.5, 1, 20) and then (0.5, 0,
				// 20).
				Vector3 screen = m_Camera2D.WorldToViewportPoint(world);
				screen *= 2;
				screen -= new Vector3 (1, 1, 0);
				return screen;
			}
			// With no current camera, IsValid receives a label naming the field and the result is
			// Vector3.zero.
			m_Camera2D.IsValid ("CameraManager.m_Camera2D");
			return Vector3.zero;
		}
		
		/// <summary>
		/// 3D用のワールド座標をスクリーン座標に変換する。
		/// </summary>
		/// <param name="world">ワールド座標</param>
		/// <returns>スクリーン座標</returns>
		public Vector3 WorldToScreen3D(Vector3 world){
			if (m_Camera3D != null) {
				// Same mapping as the 2D version. z, the depth from the camera, is doubled but
				// keeps its sign, which is what IsOnScreen3D tests.
				Vector3 screen = m_Camera3D.WorldToViewportPoint(world);
				screen *= 2;
				screen -= new Vector3 (1, 1, 0);
				return screen;
			}
			m_Camera3D.IsValid ("CameraManager.m_Camera3D");
			return Vector3.zero;
		}

		#region Culling Mask functions
		/// <summary>
		/// 2D用カメラのカリングマスクに元に戻すべき変更があるか否かを返す。
		/// </summary>
		/// <returns>2D用カメラのカリングマスクが変更されたまま元に戻されていなければ、true。</returns>
		public bool ShouldRevertCullingMask2D(){
			// Looks up whichever 2D camera is current at call time. If SetCamera2D switches
			// cameras between a change and a revert, the revert targets the new camera, finds no
			// saved mask for it, and logs an error.
			return ShouldRevertCullingMask (m_Camera2D);
		}
		/// <summary>
		/// 2D用カメラのカリングマスクを変更する。
		/// </summary>
		/// <param name="cullingMask">新しいカリングマスク</param>
		public void ChangeCullingMask2D(int cullingMask){
			// Only the first change per camera is saved; a second change before a revert is
			// refused.
			ChangeCullingMask (m_Camera2D, cullingMask);
		}
		/// <summary>
		/// 2D用カメラのカリングマスクを元に戻す。
		/// </summary>
		public void RevertCullingMask2D(){
			RevertCullingMask (m_Camera2D);
		}

		/// <summary>
		/// 3D用カメラのカリングマスクに元に戻すべき変更があるか否かを返す。
		/// </summary>
		/// <returns>3D用カメラのカリングマスクが変更されたまま元に戻されていなければ、true。</returns>
		public bool ShouldRevertCullingMask3D(){
			return ShouldRevertCullingMask (m_Camera3D);
		}
		/// <summary>
		/// 3D用カメラのカリングマスクを変更する。
		/// </summary>
		/// <param name="cullingMask">新しいカリングマスク</param>
		public void ChangeCullingMask3D(int cullingMask){
			ChangeCullingMask (m_Camera3D, cullingMask);
		}
		/// <summary>
		/// 3D用カメラのカリングマスクを元に戻す。
		/// </summary>
		public void RevertCullingMask3D(){
			RevertCullingMask (m_Camera3D);
		}
		#endregion
		#region RenderingPath functions
		/// <summary>
		/// 2D用カメラのレンダリングパスを変更する。
		/// </summary>
		/// <param name="renderingPath">新しいレンダリングパス</param>
		public void ChangeRenderingPath2D(RenderingPath renderingPath){
			// Uses the same save-once, revert-once scheme as the culling mask, kept in a separate
			// table, so both can be pending on the same camera together.
			ChangeRenderingPath (m_Camera2D, renderingPath);
		}
		/// <summary>
		/// 2D用カメラのレンダリングパスを元に戻す。
		/// </summary>
		public void RevertRenderingPath2D(){
			RevertRenderingPath (m_Camera2D);
		}
		
		/// <summary>
		/// 3D用カメラのレンダリングパスを変更する。
		/// </summary>
		/// <param name="renderingPath">新しいレンダリングパス</param>
		public void ChangeRenderingPath3D(RenderingPath renderingPath){
			ChangeRenderingPath (m_Camera3D, renderingPath);
		}
		/// <summary>
		/// 3D用カメラのレンダリングパスを元に戻す。
		/// </summary>
		public void RevertRenderingPath3D(){
			RevertRenderingPath (m_Camera3D);
		}
		#endregion-------------

		
		/// <summary>
		/// A Hashtable returns null for an unknown key. In that case IsValid is given a label built
		/// from the owner, and null is returned.
		/// </summary>
		public Camera GetCamera2D(System.Object referenceObj){
			Camera cam = (Camera)m_Cameras2D[referenceObj];
			if(cam == null){
				cam.IsValid("Camera2D_"+referenceObj);
			}
			return cam;
		}
		public Camera GetCamera3D(System.Object referenceObj){
			Camera cam = (Camera)m_Cameras3D[referenceObj];
			if(cam == null){
				cam.IsValid("Camera3D_"+referenceObj);
			}
			return cam;
		}
		/// <summary>
		/// Sets the current camera from the table without checking the key, so an unknown owner
		/// leaves no current 2D camera.
		/// </summary>
		public void SetCamera2D(System.Object referenceObj){
			m_Camera2D = (Camera)m_Cameras2D[referenceObj];
		}
		public void SetCamera3D(System.Object referenceObj){
			m_Camera3D = (Camera)m_Cameras3D[referenceObj];
		}
		
		/// <summary>
		/// 2D用カメラ。
		/// </summary>
		public Camera Camera2D { get { return m_Camera2D; } }
		/// <summary>
		/// 3D用カメラ。
		/// </summary>
		public Camera Camera3D { get { return m_Camera3D; } }

		/// <summary>
		///カメラの移動と回転の補間率。  
		///補間を行いたくない場合は、このパラメータをゼロにしておく。
		/// </summary>
		public float SmoothCoef { get { return m_SmoothCoef; } set { m_SmoothCoef = value; } }

		/// <summary>
		/// Bounds are strict, so a point exactly on an edge counts as off screen. With no current
		/// camera, WorldToScreen2D returns zero, which falls inside the bounds.
		/// </summary>
		public bool IsOnScreen2D(Vector3 world){
			Vector3 screen = WorldToScreen2D(world);
			return screen.x > -1 && screen.x < 1 && screen.y > -1 && screen.y < 1;
		}
		/// <summary>
		/// screenLimit widens or narrows the box. For example, 1.2 accepts points up to 10% of the
		/// screen width beyond each side edge, and 0.8 rejects a 10% border.
		/// </summary>
		public bool IsOnScreen2D(Vector3 world, float screenLimit){
			Vector3 screen = WorldToScreen2D(world);
			return screen.x > -screenLimit && screen.x < screenLimit && screen.y > -screenLimit && screen.y < screenLimit;
		}
		/// <summary>
		/// z &gt;= 0 keeps only points in front of the camera, since points behind it can still
		/// project to x and y inside the range.
		/// </summary>
		public bool IsOnScreen3D(Vector3 world){
			Vector3 screen = WorldToScreen3D(world);
			return screen.z >= 0 && screen.x > -1 && screen.x < 1 && screen.y > -1 && screen.y < 1;
		}
		public bool IsOnScreen3D(Vector3 world, float screenLimit){
			Vector3 screen = WorldToScreen3D(world);
			return screen.z >= 0 && screen.x > -screenLimit && screen.x < screenLimit && screen.y > -screenLimit && screen.y < screenLimit;
		}
		
		#region Position and orientation functions in 2D
		/// <summary>
		/// The immediate setters write the local transform directly and ignore SmoothCoef. The
		/// values are relative to the parent the camera was given at registration.
		/// </summary>
		public void SetImmediatePosition2D(Vector3 v){ if (m_Camera2D != null) { m_Camera2D.transform.localPosition = v; } else { m_Camera2D.IsValid("CameraManager.SetPosition"); } }
		/// <summary>
		/// Uses m_SmoothCoef as read at call time. Each call covers only part of the gap, so
		/// reaching the target needs a call every frame.
		/// </summary>
		public void SetSmoothedPosition2D(Vector3 v){ SetPosition (m_Camera2D, v, m_SmoothCoef); }
		public void SetSmoothedPosition2D(Vector3 v, float smoothCoef){ SetPosition (m_Camera2D, v, smoothCoef); }
		
		/// <summary>
		/// Takes Euler angles in degrees; the Quaternion overloads below set localRotation instead.
		/// </summary>
		public void SetImmediateOrientation2D(Vector3 v){ if (m_Camera2D != null) { m_Camera2D.transform.localEulerAngles = v; } else { m_Camera2D.IsValid("CameraManager.SetOrientation"); } }
		public void SetSmoothedOrientation2D(Vector3 v){ SetOrientation (m_Camera2D, v, m_SmoothCoef); }
		public void SetSmoothedOrientation2D(Vector3 v, float smoothCoef){ SetOrientation (m_Camera2D, v, smoothCoef); }
		public void SetImmediateOrientation2D(Quaternion v){ if (m_Camera2D != null) { m_Camera2D.transform.localRotation = v; } else { m_Camera2D.IsValid("CameraManager.SetOrientation"); } }
		public void SetSmoothedOrientation2D(Quaternion v){ SetOrientation (m_Camera2D, v, m_SmoothCoef); }
		public void SetSmoothedOrientation2D(Quaternion v, float smoothCoef){ SetOrientation (m_Camera2D, v, smoothCoef); }
		#endregion
		#region Position and orientation functions in 3D
        /// <summary>
        /// Set the position immediately without the interpolation
        /// </summary>
        /// <param name="v">Position vector</param>
		public void SetImmediatePosition3D(Vector3 v){ if (m_Camera3D != null) { m_Camera3D.transform.localPosition = v; } else { m_Camera3D.IsValid("CameraManager.SetPosition"); } }

        /// <summary>
        /// Set the position by the interpolation
        /// </summary>
        /// <param name="v">Position vector</param>
        public void SetSmoothedPosition3D(Vector3 v){ SetPosition (m_Camera3D, v, m_SmoothCoef); }

        /// <summary>
        /// Set the position by the interpolation
        /// </summary>
        /// <param name="v">Destination Position</param>
        /// <param name="smoothCoef">the rate of position changing is the product with smoothCoef</param>
        public void SetSmoothedPosition3D(Vector3 v, float smoothCoef){ SetPosition (m_Camera3D, v, smoothCoef); }
		
		/// <summary>
		/// The 3D position and orientation setters mirror the 2D ones on the current 3D camera.
		/// </summary>
		public void SetImmediateOrientation3D(Vector3 v){ if (m_Camera3D != null) { m_Camera3D.transform.localEulerAngles = v; } else { m_Camera3D.IsValid("CameraManager.SetOrientation"); } }
        public void SetSmoothedOrientation3D(Vector3 v)
        {
            SetOrientation(m_Camera3D, v, m_SmoothCoef);
        }
		public void SetSmoothedOrientation3D(Vector3 v, float smoothCoef){ SetOrientation (m_Camera3D, v, smoothCoef); }
		public void SetImmediateOrientation3D(Quaternion v){ if (m_Camera3D != null) { m_Camera3D.transform.localRotation = v; } else { m_Camera3D.IsValid("CameraManager.SetOrientation"); } }
		public void SetSmoothedOrientation3D(Quaternion v){ SetOrientation (m_Camera3D, v, m_SmoothCoef); }
		public void SetSmoothedOrientation3D(Quaternion v, float smoothCoef){ SetOrientation (m_Camera3D, v, smoothCoef); }
		#endregion
		#region TalreVia
		/// <summary>
		/// Initialize this instance.
		/// </summary>
		override public void Initialize(){
			base.Initialize ();
			// Replaces the default of 1.0 given at the field with the configured value.
			m_SmoothCoef = JalbeVio.Config.GetPropertyAsFloat("CameraSmoothCoef");
		}
		/// <summary>
		/// Clear this instance.
		/// </summary>
		override public void Clear(){
			base.Clear ();
			// Drops the saved originals without writing them back, so cameras keep their changed
			// masks and paths, and a later Revert call logs an error.
			m_CullingMask.Clear ();
			m_RenderingPath.Clear ();
		}

		/// <summary>
		/// Shutdown this instance.
		/// </summary>
		override public void Shutdown(){
			base.Shutdown ();
			// Empties both camera tables; the current-camera fields are not changed here.
			m_Cameras2D.Clear ();
			m_Cameras3D.Clear ();
		}
		#endregion

		/// <summary>
		///補間タイプのカメラ移動などの速度計算。 
		///60FPS、smoothCoefを1を入力したら、変化速度が1(=1unitに移動)  
		///120FPS、smoothCoefを0.5を入力したら、変化速度が0.25(=1unitの1/4に移動)  
		/// </summary>
		/// <returns>補間係数　（カメラの移動または回転用）</returns>
		/// <param name="smoothCoef">Smooth coefficient.</param>
		private float ComputeSmoothCoef(float smoothCoef){
			// Scales the coefficient by this frame's length against a 0.016 second frame. For
			// example, smoothCoef 0.5 with deltaTime 0.032 gives 1.0, and smoothCoef 1 with
			// deltaTime 0.05 gives 3.125, which the clamp limits to 1, a jump straight to the
			// target.
			var lerpValue = smoothCoef * Time.deltaTime / 0.016f;
			return Mathf.Clamp(lerpValue, 0, 1);
		}

		/// <summary>
		/// 2D及び3Dの使用カメラの位置を変更する。
		/// </summary>
		/// <param name="cam">カメラ。</param>
		/// <param name="v">位置ベクトル。</param>
		/// <param name="smoothCoef">補間係数。</param>
		private void SetPosition(Camera cam, Vector3 v, float smoothCoef){
			if (cam != null) {
				// Moves by the factor times the remaining gap. Example: with the camera at 0, a
				// target of 10 and a factor of 0.25, successive calls give 2.5, then 4.375, so the
				// camera approaches the target without overshooting.
				cam.transform.localPosition += (v - cam.transform.localPosition) * ComputeSmoothCoef (smoothCoef);
			}else{
				cam.IsValid("CameraManager.SetPosition");
			}
		}

		/// <summary>
		/// 2D及び3Dの使用カメラの向きを変更する。
		/// オイラー角を使用する。
		/// </summary>
		/// <param name="cam">カメラ。</param>
		/// <param name="v">オイラー角で表した回転ベクトル。</param>
		/// <param name="smoothCoef">補間係数。</param>
		private void SetOrientation(Camera cam, Vector3 v, float smoothCoef){
			if (cam != null) {
				// Each Euler angle turns by its shortest signed difference, so going from 350 to 10
				// with a step of 0.5 crosses 0 and lands on 0.
				Vector3 from = cam.transform.localEulerAngles;
				cam.transform.localEulerAngles += new Vector3(Mathf.DeltaAngle(from.x, v.x), Mathf.DeltaAngle(from.y, v.y), Mathf.DeltaAngle(from.z, v.z)) * ComputeSmoothCoef (smoothCoef);
			}else{
				cam.IsValid("CameraManager.SetOrientation");
			}
		}
		
		/// <summary>
		/// 2D及び3Dの使用カメラの向きを変更する。
		/// クオータニオンを使用する。
		/// </summary>
		/// <param name="cam">カメラ。</param>
		/// <param name="v">クオータニオンで表した回転ベクトル。</param>
		/// <param name="smoothCoef">補間係数。</param>
		private void SetOrientation(Camera cam, Quaternion v, float smoothCoef){
			if (cam != null) {
				// Slerp with the clamped factor: 0 keeps the current rotation, and 1 snaps to the
				// target.
				cam.transform.localRotation = Quaternion.Slerp (cam.transform.localRotation, v, ComputeSmoothCoef (smoothCoef));
			}else{
				cam.IsValid("CameraManager.SetOrientation");
			}
		}

		/// <summary>
		/// 2D及び3Dの使用カメラのカリングマスクに元に戻すべき変更があるか否かを返す。
		/// </summary>
		/// <param name="cam">カメラ。</param>
		private bool ShouldRevertCullingMask(Camera cam){
			if (cam != null) {
				// With no camera, this returns false after IsValid.
				return m_CullingMask.ContainsKey (cam);
			}else{
				cam.IsValid("CameraManager.ChangeCullingMask");
			}
			return false;
		}
		/// <summary>
		/// 2D及び3Dの使用カメラのレンダリング時のカリングマスクを変更する。
		/// </summary>
		/// <param name="cam">カメラ。</param>
		/// <param name="cullingMask">新しいカリングマスク</param>
		private void ChangeCullingMask(Camera cam, int cullingMask){
			if (cam != null) {
				// The camera's current mask is stored before it is overwritten, so Revert returns
				// to the value from before the first change.
				if (!m_CullingMask.ContainsKey (cam)) {
					m_CullingMask.Add (cam, cam.cullingMask);
					cam.cullingMask = cullingMask;
				} else {
					Logger.Log("Error","ChangeCullingMask is not possible as some previous changes were performed and not reverted yet");
				}
			}else{
				cam.IsValid("CameraManager.ChangeCullingMask");
			}
		}
		/// <summary>
		/// 2D及び3Dの使用カメラのレンダリング時のカリングマスクを元に戻す。
		/// </summary>
		/// <param name="cam">カメラ。</param>
		private void RevertCullingMask(Camera cam){
			if (cam != null) {
				if (m_CullingMask.ContainsKey (cam)) {
					// Removing the entry after restoring allows the next Change call on this
					// camera.
					cam.cullingMask = (int)m_CullingMask[cam];
					m_CullingMask.Remove(cam);
				} else {
					Logger.Log("Error","RevertCullingMask is not possible as no changing were performed before this operation");
				}
			}else{
				cam.IsValid("CameraManager.RevertCullingMask");
			}
		}

		/// <summary>
		/// 2D及び3Dの使用カメラのレンダリングパスを変更する。
		/// </summary>
		/// <param name="cam">カメラ。</param>
		/// <param name="renderingPath">新しいレンダリングパス</param>
		private void ChangeRenderingPath(Camera cam, RenderingPath renderingPath){
			if (cam != null) {
				// The path in use is stored before it is overwritten; a second change before a
				// revert logs an error and leaves the path as it is.
				if (!m_RenderingPath.ContainsKey (cam)) {
					m_RenderingPath.Add (cam, cam.renderingPath);
					cam.renderingPath = renderingPath;
				} else {
					Logger.Log("Error","ChangeRenderingPath is not possible as some previous changes were performed and not reverted yet");
				}
			}else{
				cam.IsValid("CameraManager.ChangeRenderingPath");
			}
		}
		/// <summary>
		/// 2D及び3Dの使用カメラのレンダリングパスを元に戻す。
		/// </summary>
		/// <param name="cam">カメラ。</param>
		private void RevertRenderingPath(Camera cam){
			if (cam != null) {
				if (m_RenderingPath.ContainsKey (cam)) {
					// Restores the saved path and removes the entry, so ChangeRenderingPath may be
					// called on this camera again.
					cam.renderingPath = (RenderingPath)m_RenderingPath[cam];
					m_RenderingPath.Remove(cam);
				} else {
					Logger.Log("Error","RevertRenderingPath is not possible as no changing were performed before this operation");
				}
			}else{
				cam.IsValid("CameraManager.RevertRenderingPath");
			}
		}

	}
}
