/*
 * Shakes the HUD through two scrollbars when a water balloon hits the observed character. OnEnable
 * and OnDisable add and remove the hit handler. Each hit adds a kick to currentPosition. Update
 * decays the kick toward zero, multiplies it by a sine wave, smooths the result into newPosition
 * and maps it onto the scrollbars.
 */
using UnityEngine;
using UnityEngine.UI; // Scrollbar

namespace GarlaTo
{
    namespace HUD
    {

        [RequireComponent(typeof(BSHUDBasic))]
        public class BSHUDShaking : BSHUDEffectBase
        {
            public Scrollbar horizontal;
            public Scrollbar vertical;
            BasicCharacterBase observedClass;

            public float smoothFactor = 2;
            public float frequency = 1;
            public float amplitude = 2;

            [SerializeField]
            Vector2 currentPosition = new Vector2(0.5f, 0.5f);
            Vector2 newPosition = new Vector2(0.5f, 0.5f);

            Vector3 lastVel = Vector3.zero;

            void OnEnable()
            {
                WaterBalloon.onHitEvent += OnHitEvent;
            }

            void OnHitEvent(BasicCharacterBase source, BasicCharacterBase dest, float wetValue, Vector3 hitPosition)
            {
                if(dest == observedClass)
                {
                    Vector3 hitOffset = (hitPosition - observedClass.transform.position);

                    Vector2 shake = Vector2.zero;
                    float angleToRight = Vector3.Angle(hitOffset, observedClass.transform.right);
                    // The size of the kick is wetValue/100, capped at 1; the sign comes from the
                    // side of the hit. Example: wetValue 50 from the left (more than 90 degrees
                    // from right) gives x = -0.5.
                    shake.x = Mathf.Clamp01(wetValue / 100) * (angleToRight > 90 ? -1 : 1);
                    float angleToForward = Vector3.Angle(hitOffset, observedClass.transform.forward);
                    shake.y = Mathf.Clamp01(wetValue / 100) * (angleToForward > 90 ? -1 : 1);

                    currentPosition += shake;
                }
            }

            void Update()
            {
                float wave = amplitude * Mathf.Sin(2 * Mathf.PI * frequency * Time.timeSinceLevelLoad);

                // Refreshed every frame from the HUD, so after a switch, hits on the previous
                // character no longer shake it.
                observedClass = BSHUDBase.ObservedClass;

                if (horizontal && vertical)
                {
                    currentPosition = Vector3.Lerp(currentPosition, Vector2.zero, smoothFactor * Time.deltaTime);

                    newPosition.x = Mathf.Lerp(newPosition.x, currentPosition.x * wave, smoothFactor * Time.deltaTime);
                    newPosition.y = Mathf.Lerp(newPosition.y, currentPosition.y * wave, smoothFactor * Time.deltaTime);


                    // Maps the range -1..1 onto the scrollbar's 0..1, so a zero offset sits at the
                    // centre, 0.5.
                    horizontal.value = (newPosition.x + 1) / 2;
                    vertical.value = (newPosition.y + 1) / 2;
                }
            }
            void OnDisable()
            {
                WaterBalloon.onHitEvent -= OnHitEvent;
            }
        }

    } // namespace HUD
} // namespace GarlaTo
