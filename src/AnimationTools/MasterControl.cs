/*
 * Draws a timeline bar along the bottom of the screen that follows the master animator's current
 * layer-0 state and lets the user scrub it. Each GUI pass loads the master's position into the
 * slider. When the slider value changes, every listed animator and the master are replayed from
 * the chosen point on all their layers.
 */
namespace AnimationTools {
	using System;
	using UnityEngine;
	using UnityEngine.UI;
	
	public class MasterControl : MonoBehaviour
	{
		public Animator masterAnimator;
		public Animator[] animators;
		private float inValue;
		private float outValue;
		public int targetFrameRate = 60;
	
		private void Start() {
			Application.targetFrameRate = targetFrameRate;
			// Fixing the capture frame rate makes each frame advance game time by exactly
			// 1/targetFrameRate seconds (1/60 s by default), whatever the real frame time.
			Time.captureFramerate = targetFrameRate;
		}
	
		private void OnGUI() {
			if (masterAnimator) {
				var time = masterAnimator.GetCurrentAnimatorStateInfo(0).length;
				outValue = Utils.GetFractor(masterAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime);
				var r = new Rect(0, Screen.height - 100, Screen.width, 100);
				GUI.Box(r, string.Empty);
				GUILayout.BeginArea(r);
				GUILayout.FlexibleSpace();
				var selectedTime = TimeSpan.FromSeconds(inValue * time);
				var lenTime = TimeSpan.FromSeconds(time);
				GUILayout.BeginHorizontal();
				GUILayout.Box(string.Format("{0:D2}:{1:D2}", selectedTime.Minutes, selectedTime.Seconds), GUILayout.ExpandWidth(false));
				inValue = GUILayout.HorizontalSlider(outValue, 0, 1);
				GUILayout.Box(string.Format("{0:D2}:{1:D2}", lenTime.Minutes, lenTime.Seconds), GUILayout.ExpandWidth(false));
				GUILayout.EndHorizontal();
				// The slider starts from outValue on each pass, so it differs only when the user
				// drags it. Copying the value back afterwards prevents a second replay.
				if (inValue != outValue) {
					foreach (var anim in animators) {
						for (int i = 0; i < anim.layerCount; i++) {
							var currentInfo = anim.GetCurrentAnimatorStateInfo(i);
							// Scaled by the master's length against the clip, so both reach the same
							// second: a 5 s clip under a 10 s master at slider 0.25 plays from 0.5.
							var lengthRatio = time / currentInfo.length;
							anim.Play(currentInfo.fullPathHash, i, inValue * lengthRatio);
						}
					}
					for (int i = 0; i < masterAnimator.layerCount; i++) {
						var currentInfo = masterAnimator.GetCurrentAnimatorStateInfo(i);
						masterAnimator.Play(currentInfo.fullPathHash, i, inValue);
					}
					outValue = inValue;
				}
				GUILayout.FlexibleSpace();
				GUILayout.EndArea();
			}
		}
	}
}
