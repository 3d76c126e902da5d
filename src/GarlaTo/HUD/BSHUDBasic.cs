/*
 * Runs a heads-up display for whichever character the camera is observing. Update reads the
 * observed character from CameraObserve each frame and refreshes the health, ammo, record and rank
 * widgets, the weapon slot animators and the stats panel's swing open and shut. LateUpdate
 * squares, rotates and recentres the minimap, rebuilds radar dots when the character count
 * changes, and caches a screen rectangle above each "Player"-tagged character for OnGUI. OnGUI
 * draws immediate-mode labels over bases, items and characters, and sets PlayerDot.alwaysShown,
 * which the minimap coroutine started in Start reads and clears. Character add, remove and
 * team-switch events, subscribed between OnEnable and OnDisable, rebuild the two cached character
 * arrays.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Camera = UnityEngine.Camera;

namespace GarlaTo.HUD
{
	public class BSHUDBasic : BSHUDBase {

		/// <summary>
		/// Values are cast to int and eased into the weapon animator's "State" float, so their
		/// order is the animator contract: Disable 0, Normal 1, Heated 2, Reload 3.
		/// </summary>
		private enum WeaponStateHUD{
			Disable,
			Normal,
			Heated,
			Reload,
		}

		public GUISkin guiSkin;
		public Texture2D speakerIcon;
		public Texture2D defaultCrosshair;
		/// <summary>
		/// Start and Update replace this with the RotatableGuiItem on this GameObject, whatever the
		/// inspector holds. Update switches it off every frame and re-enables it only while the
		/// observed character has a weapon and the cursor is hidden.
		/// </summary>
		public RotatableGuiItem crosshar;
		/// <summary>
		/// Seconds the stats panel stays open after the observed character changes. Awake and
		/// SwitchObserve copy it into hideStatsTime.
		/// </summary>
		public float HideStatsTime = 3;
		public WaterDropletManager waterDropletManager;
		/// <summary>
		/// When true, OnGUI returns before applying the skin or drawing anything.
		/// </summary>
		public bool disableGUI;
		
		#region Camera and Canvases
		public Camera HUDCamera;
		public Canvas childCanvas;
		public Animator childCanvasAnimator;
		#endregion
		//Player Stats HUD
		public Image playerSymbol;
		public Text playerName;
		public Text playerTeam;
		public Text playerTeamRank;
		public Image healthBarImage;
		public Image healthBarHolder;
		public Image healthBarIndicator;
		public Slider healthSlider;
		public Text textHealth;
		public RectTransform playerStatsPanel;
		public Text playerTakeDown;
		public Text playerStreak;
		public Text playerDefeated;
		//Weapon HUD
		public Transform weaponList;
		public Slider weaponAmmoSlider;
		public Text weaponAmmo;
		/// <summary>
		/// Update raises each max component to at least the matching min. Teammate icons in OnGUI
		/// interpolate between the two by distance.
		/// </summary>
		public Vector2 iconSizeMax = new Vector2(300,50);
		public Vector2 iconSizeMin = new Vector2(100,50);
		//paneList HUD
		public CommandMenu commandButtons = new CommandMenu();
		///<summary>
		///Sprite list to save loaded icon from list to speed up process.
		///</summary>
		private Dictionary<string, Sprite> spriteList = new Dictionary<string, Sprite>();

		/// <summary>
		/// Raidar display
		/// </summary>
		public RectTransform minimapPanel;
		public RectTransform minimap;
		public RectTransform ammoPanel;
		public GameObject weaponImagePrefab;
		public Image playerDotPrefab;
		public Image playerArrowPrefab;
		public Image specialPlayerDotPrefab;

		private CameraOrbit camOrbit;
		/// <summary>
		/// Countdown in seconds. Update subtracts deltaTime, clamps it at 0 and keeps the stats
		/// panel open while it is above 0.
		/// </summary>
		private float hideStatsTime = 3;
		private Transform backupTarget;
		private float defaultFOV =60;
		private float defaultTreeBillboardDistance = 300;
		
		/// <summary>
		/// One radar entry per character. LateUpdate creates it, dictRadarDot owns it and its
		/// images are parented under the minimap. alwaysShown is set by OnGUI for labelled
		/// characters and cleared by the coroutine after one positioning pass, so it must be set
		/// again to keep an enemy visible.
		/// </summary>
		public class PlayerDot
		{
			public BasicTrianga player;
			public Image dot;
			public Image arrow;
			public bool alwaysShown;

			/// <summary>
			/// Destroys the dot and arrow GameObjects only. The caller must still drop the
			/// PlayerDot from the dictionary, as LateUpdate does with Clear.
			/// </summary>
			public void Dispose()
			{
				if ( dot )
					GameObject.Destroy( dot.gameObject );
				if ( arrow )
					GameObject.Destroy( arrow.gameObject );
			}
			public void HideAll()
			{
				if ( dot )
					dot.enabled = false;
				if ( arrow )
					arrow.enabled = false;
			}
			public void ShowAll()
			{
				if ( dot )
					dot.enabled = true;
				if ( arrow )
					arrow.enabled = true;
			}
		}
		/// <summary>
		/// Screen rectangle per character GameObject, recomputed in LateUpdate and read by OnGUI as
		/// the anchor that labels are rescaled around.
		/// </summary>
		private Dictionary<GameObject, Rect> dictDisplayRect = new Dictionary<GameObject, Rect>();
		/// <summary>
		/// Radar dots keyed by character. LateUpdate rebuilds it wholesale whenever its count
		/// differs from BasicTrianga.ActiveCharacterCount.
		/// </summary>
		private Dictionary<GameObject, PlayerDot> dictRadarDot = new Dictionary<GameObject, PlayerDot>();
		private NetStart netstart;
		
		/// <summary>
		/// Null whenever nothing is observed. Update checks for that before reading the view-angle
		/// parameters.
		/// </summary>
		private static Animator observedAnimator
		{
			get
			{
				if (BSHUDBase.observedClass)
					return BSHUDBase.observedClass.AnimatorComponent;
				return null;
			}
		}

		/// <summary>
		/// Characters tagged "Player"; the second array holds every other character. Both stay null
		/// until RefreshObserving first runs, and OnGUI checks for that.
		/// </summary>
		BasicCharacterBase[] listObservingPlayers;
		BasicCharacterBase[] listObservingSpecialPlayers;

		/// <summary>
		/// Every label helper projects through BSHUDBase.ObservingCamera, which Update reassigns
		/// each frame, so results follow the current observing camera.
		/// </summary>
		Rect GetDrawLabelRect(Vector3 labelWorldPosition, int width, int height)
		{
			return Utils.GetDrawLabelRect(BSHUDBase.ObservingCamera, labelWorldPosition, width, height);
		}

		Rect CenterRectScale(Rect rect, int width, int height)
		{
			return Utils.CenterRectScale(rect, width, height);
		}

		Rect DrawLabelInfo(Vector3 labelWorldPosition, GUIContent content, int width, int height)
		{
			return Utils.DrawLabelInfo(BSHUDBase.ObservingCamera, labelWorldPosition, content, width, height);
		}
		Rect DrawLabelInfo(Vector3 labelWorldPosition, GUIContent content, GUIStyle style, int width, int height)
		{
			return Utils.DrawLabelInfo(BSHUDBase.ObservingCamera, labelWorldPosition, content, style, width, height);
		}
		Rect DrawLabelInfo(Vector3 labelWorldPosition, Vector3 pointerWorldPosition, GUIContent content, int width, int height, Color lineColor)
		{
			return Utils.DrawLabelInfo(BSHUDBase.ObservingCamera, labelWorldPosition, pointerWorldPosition, content, width, height, lineColor);
		}
		Rect DrawLabelInfo(Vector3 labelWorldPosition, Vector3 pointerWorldPosition, GUIContent content, GUIStyle style, int width, int height, Color lineColor)
		{
			return Utils.DrawLabelInfo(BSHUDBase.ObservingCamera, labelWorldPosition, pointerWorldPosition,content, style, width, height, lineColor);
		}

		/// <summary>
		/// Makes the stats panel start open for HideStatsTime seconds.
		/// </summary>
		void Awake()
		{
			hideStatsTime = HideStatsTime;
		}

		/// <summary>
		/// The most recently enabled HUD becomes the shared instance before its event handlers are
		/// attached.
		/// </summary>
		void OnEnable()
		{
			BSHUDBase.Instance = this;
			RegisterEvents();
		}

		/// <summary>
		/// Ignores which character changed and rebuilds both arrays from scratch.
		/// </summary>
		void OnCharacterRemoved(BasicCharacterBase character)
		{
			RefreshObserving();
		}
		void OnCharacterAdded(BasicCharacterBase character)
		{
			RefreshObserving();
		}

		void OnDisable()
		{
			UnregisterEvents();
		}

		/// <summary>
		/// Unsubscribes again. Removing a handler that is not attached has no effect on a C# event,
		/// so running this after OnDisable is harmless.
		/// </summary>
		void OnDestroy()
		{
			OnDisable();
		}

		/// <summary>
		/// Splits all characters by the "Player" tag, so each character lands in exactly one of the
		/// two arrays. Each call allocates new arrays.
		/// </summary>
		void RefreshObserving()
		{
			listObservingPlayers = BasicCharacterBase.FindAll((item) => item.CompareTag("Player"));
			listObservingSpecialPlayers = BasicCharacterBase.FindAll((item) => !item.CompareTag("Player"));
		}

		void RegisterEvents()
		{
			BasicCharacterBase.onCharAdded += OnCharacterAdded;
			BasicCharacterBase.onCharRemoved += OnCharacterRemoved;
			BasicCharacterBase.onCharSwitchTeam += OnCharacterSwitchTeam;
			WaterBalloon.onHitEvent += OnHitEvent;
		}

		void UnregisterEvents()
		{
			BasicCharacterBase.onCharAdded -= OnCharacterAdded;
			BasicCharacterBase.onCharRemoved -= OnCharacterRemoved;
			BasicCharacterBase.onCharSwitchTeam -= OnCharacterSwitchTeam;
			WaterBalloon.onHitEvent -= OnHitEvent;
		}

		void Start()
		{
			// With a screen-space overlay canvas the root transform does not affect drawing, so it
			// is reset to identity. LateUpdate uses this transform's position as the minimap
			// centre when nothing is observed.
			if ( childCanvas && childCanvas.renderMode == RenderMode.ScreenSpaceOverlay )
			{
				transform.position = Vector3.zero;
				transform.rotation = Quaternion.identity;
				transform.localScale = Vector3.one;
			}
			// The crosshair starts disabled. Update decides each frame whether to show it.
			crosshar = gameObject.GetComponent<RotatableGuiItem>();
			if (crosshar)
			{
				crosshar.enabled = false;
			}
			// Falls back to an icon from Resources when none is assigned; Resources.Load returns
			// null if that asset is absent.
			if (!speakerIcon )
				speakerIcon = (Texture2D)Resources.Load("Texture/SpeakerIconOrange");
			// The minimap sprite is taken from MapSettings only when a NetStart instance exists
			// and the map provides one.
			if ( NetStart.Instance && MapSettings.Instance.minimap != null && minimap )
				minimap.GetComponent<Image>().sprite = MapSettings.Instance.minimap;
			// The coroutine loops for the component's lifetime and spreads radar dot updates
			// across frames.
			StartCoroutine( MinimapUpdateCoroutine() );
		}
		
		void OnCharacterSwitchTeam(BasicCharacterBase character, int oldTeam, int newTeam)
		{
			RefreshObserving();
		}

		/// <summary>
		/// Only hits on the observed, vulnerable character add droplets, scaled linearly by the
		/// hit's share of wetMax. Example: wetMax 100, wetValue 25 gives 0.25, so 1 + 19 × 0.25 =
		/// 5.75, truncated to 5 droplets. Nothing clamps the ratio.
		/// </summary>
		void OnHitEvent(BasicCharacterBase source, BasicCharacterBase dest, float wetValue, Vector3 hitPosition)
		{
			if ( dest == observedClass && waterDropletManager && !observedClass.IsInvulnerable )
			{
				var percentageValue = ( wetValue / observedClass.wetMax );
				var minDrop = 1;
				var maxDrop = 20;
				int randomDrop = (int)( minDrop + ( maxDrop - minDrop ) * percentageValue );
				waterDropletManager.AddDroplet( randomDrop );
			}
		}

		/// <summary>
		/// Ignores the argument's identity and rereads the observed pair from CameraObserve. It
		/// then reopens the stats panel, clears droplets, rebuilds the weapon icons and sets the
		/// player symbol before the base class runs.
		/// </summary>
		protected override void SwitchObserve (GameObject newObserve)
		{
			RefreshObserving();
			if ( newObserve )
			{
				observed = CameraObserve.Instance.observed;
				observedClass = CameraObserve.Instance.ObservedClass;
				if (observedClass)
				{
					hideStatsTime = HideStatsTime;
					//Destroy all droplet(s)
					if (waterDropletManager)
						waterDropletManager.DestroyAllDroplets();
					//Weapon List
					if (weaponList)
					{
						//delete all child of amounList
						if (weaponList.childCount != observedClass.weaponList.Length)
							Utils.DeleteAllChild(weaponList);
						//add new weapon image
						if (weaponImagePrefab)
						{
							// count is 1-based: it is the slot number shown as text and, minus
							// one, the child index to reuse. A new icon is instantiated only when
							// there are more weapons than children.
							int count = 1;
							foreach (Weapon weapon in observedClass.weaponList)
							{
								GameObject newImage;
								if (count > weaponList.childCount)
								{
									newImage = (GameObject)Instantiate(weaponImagePrefab);
									newImage.transform.SetParent(weaponList, false);
								}
								else
								{
									newImage = weaponList.GetChild(count - 1).gameObject;
								}
								//Add a sprite into a new GameObject by its loaded Texture.
								Sprite sprite = null;
								// Sprites are cached by texture name, so switching back to a
								// character reuses them. Two different textures with the same name
								// would share the first sprite created.
								if (!spriteList.TryGetValue(weapon.preview.name, out sprite))
								{
									sprite = Sprite.Create(weapon.preview, new Rect(0, 0, weapon.preview.width, weapon.preview.height), new Vector2(0.5f, 0.5f));
									sprite.name = weapon.preview.name;
									spriteList.Add(sprite.name, sprite);
								}
								// Icons with a BSGUIContentElement are filled through it.
								// Otherwise the icon's first child must hold an Image and some
								// descendant must hold a Text.
								var guiContentElement = newImage.GetComponent<BSGUIContentElement>();
								if (guiContentElement)
								{
									guiContentElement.imageSprite = sprite;
									guiContentElement.textObjectContent = count.ToString();
								}
								else
								{
									//This method is used to support our older prefab
									Image image = newImage.transform.GetChild(0).GetComponentInChildren<Image>();
									image.sprite = sprite;
									Text text = newImage.transform.GetComponentInChildren<Text>();
									text.text = count.ToString();
								}
								count++;
							}
						}
					}
					//Player Info on HUD
					if (playerSymbol && observedClass.characterData != null)
					{
						var characterData = observedClass.characterData;
						Sprite sprite = null;
						if (characterData.previewSmall)
						{
							if (!spriteList.TryGetValue(characterData.previewSmall.name, out sprite))
							{
								// Uses the same name-keyed cache as the weapon icons. previewSmall
								// must be a Texture2D for this cast to succeed.
								sprite = Sprite.Create((Texture2D)characterData.previewSmall, new Rect(0, 0, characterData.previewSmall.width, characterData.previewSmall.height), new Vector2(0.5f, 0.5f));
								spriteList.Add(characterData.previewSmall.name, sprite);
							}
							playerSymbol.sprite = sprite;
						}
					}
				}
			}
			base.SwitchObserve (newObserve);
		}
		public Vector2 ProjectToMap( GameObject player, RectTransform map)
		{
			return ProjectToMap( player.transform, map );
		}

		/// <summary>
		/// Maps world X/Z to a minimap-local offset: the terrain centre goes to (0,0) and terrain
		/// edges go to ±half the map size, with height ignored. Example: a terrain at the origin
		/// sized 1000×1000 and a player at (750, y, 250) give a relative position of (250, −250),
		/// normalised to (0.5, −0.5). On a 400×400 map that is (100, −100). Requires an active
		/// terrain.
		/// </summary>
		public Vector2 ProjectToMap( Transform player, RectTransform map)
		{
			Vector3 terrainPos = Terrain.activeTerrain.transform.position;
			Vector3 terrainSize = Terrain.activeTerrain.terrainData.size;
			Vector3 playerPos = player.position - ( terrainPos + terrainSize / 2f );
			playerPos.x = playerPos.x / ( terrainSize.x / 2f );
			playerPos.z = playerPos.z / ( terrainSize.z / 2f );

			var mapSize = Utils.GetSizeRectTransform( map );

			return new Vector2( playerPos.x * mapSize.x / 2f, playerPos.z * mapSize.y / 2f );
		}

		/// <summary>
		/// Iterates a ToArray snapshot so LateUpdate can clear and rebuild dictRadarDot between
		/// yields without breaking enumeration. After each dot of another live character it waits
		/// 0.5 s divided by the active count, so a full pass takes about half a second. Example: 10
		/// characters gives a 0.05 s wait per dot.
		/// </summary>
		private IEnumerator MinimapUpdateCoroutine()
		{
			while ( gameObject )
			{
				if ( observedClass && minimap && childCanvas.enabled )
				{
					foreach( var pd in dictRadarDot.Values.ToArray() )
					{
						// The observed character's own dot and dots of destroyed characters are
						// hidden without waiting.
						if ( pd.player != observedClass && pd.player )
						{
							//For performances reason, only show team mate and non-player triangas
							if ( pd.player.IsSameTeam( observedClass ) || pd.player.GetType() != typeof(BasicTrianga) || pd.alwaysShown)
							{
								if ( pd.dot )
								{
									//Use local position and translate to make sure everything works good for recttransform / canvas version.
									pd.dot.transform.localPosition = Vector3.zero;
									Vector2 offset = ProjectToMap( pd.player.transform, minimap );
									pd.dot.transform.Translate( offset.x, offset.y, 0 );
									// Red marks an enemy and green a teammate. Alpha is halved
									// once the character is fully wet.
									Color playerColor = Color.red;
									if ( pd.player.IsSameTeam( observedClass ) )
										playerColor = Color.green;
									
									//Turn to semi-transparent when player is wet.
									if ( pd.player.getWet01() >= 1f )
										playerColor.a = 0.5f;
									
									pd.dot.color = playerColor;
									// Clearing the flag here means OnGUI must keep setting it for
									// an enemy to stay shown on later passes.
									pd.alwaysShown = false;
								}
								pd.ShowAll();
							}else
							{
								pd.HideAll();
							}
							if ( BasicTrianga.ActiveCharacterCount > 0 )
								yield return new WaitForSeconds( 0.5f / BasicTrianga.ActiveCharacterCount );
							else
								yield return new WaitForEndOfFrame();
						}else
							pd.HideAll();
					}
				}
				// Yields once per outer loop so the coroutine cannot spin within a frame when no
				// dots need work.
				yield return new WaitForEndOfFrame();
			}
		}

		void Update()
		{
			// Keeps the icon size interpolation in OnGUI from shrinking icons as teammates come
			// closer.
			if ( iconSizeMax.x < iconSizeMin.x ) iconSizeMax.x = iconSizeMin.x;
			if ( iconSizeMax.y < iconSizeMin.y ) iconSizeMax.y = iconSizeMin.y;

			// Off by default each frame; only the weapon branch below turns it back on.
			if ( crosshar )
				crosshar.enabled = false;

			if ( netstart == null )
				netstart = NetStart.Instance;
			
			if ( !camOrbit )
				camOrbit = CameraOrbit.Instance;

			// The panel pivots on its left edge when the camera is offset to the right (camOffsetX
			// > 0) and on its right edge otherwise, always anchored at the top.
			if ( playerStatsPanel && camOrbit )
			{
				playerStatsPanel.pivot = new Vector2( camOrbit.camOffsetX > 0 ? 0 : 1 , 1 );
			}

			if ( GameSettings.Instance )
			{
				defaultFOV = GameSettings.Instance.videoSettings.defaultFOV;
			}

			// Refreshed every frame, overriding what SwitchObserve stored; both become null when
			// there is no CameraObserve instance.
			observed = CameraObserve.Instance ? CameraObserve.Instance.observed : null;
			observedClass = CameraObserve.Instance ? CameraObserve.Instance.ObservedClass : null;
			ObservingCamera = CameraObserve.ObservingCamera;
			if ( observed )
			{
				// While the cursor is visible, the orbit camera eases toward the character's
				// facing plus the animator's "VAngle" and "HAngle" at a rate of 2 × deltaTime.
				if ( observedAnimator != null && Cursor.visible && CameraOrbit.Instance )
				{
					Vector2 camRotation = CameraOrbit.Instance.GetXY();
					camRotation = new Vector2( Mathf.LerpAngle( camRotation.x, observed.transform.eulerAngles.x + observedAnimator.GetFloat("VAngle"), 2f * Time.deltaTime),  Mathf.LerpAngle( camRotation.y, observed.transform.eulerAngles.y + observedAnimator.GetFloat("HAngle"), 2 * Time.deltaTime) );
					camOrbit.ManualXY( camRotation.x, camRotation.y );
				}
			}
			else
			{
				// Clearing this forces the no-character branch further down.
				observedClass = null;
			}
			if (!crosshar)
			{
				crosshar = gameObject.GetComponent<RotatableGuiItem>();
			}
			if (healthBarIndicator)
			{
				// Hidden here and shown again later only for a wet observed character with the
				// cursor hidden.
				healthBarIndicator.gameObject.SetActive(false);
			}
			if (observedClass)
			{
				
				if ( childCanvas )
				{
					//Animation
					if (childCanvasAnimator)
					{
						childCanvasAnimator.SetBool("Highlighted", false);
						childCanvasAnimator.SetBool("Pressed", Input.GetAxis("Interact") > 0.5f);
						if (!Cursor.visible)
						{
							childCanvasAnimator.SetBool("Normal", Input.GetAxis("Interact") < 0.5f);
							childCanvasAnimator.SetBool("Disabled", false);
						}
						else
						{
							childCanvasAnimator.SetBool("Normal", false);
							childCanvasAnimator.SetBool("Disabled", true);
						}
					}
					//Change Values
					if ( playerName )
					{
						// Humans show PlayerName. AI shows PlayerName too, except in debug mode,
						// where a BasicTrianga shows its action mode, stuck value and whether it
						// has seen its enemy. The text is assigned only when it differs.
						StringBuilder sb = new StringBuilder();
						if (!observedClass.controlledByAI)
						{
							sb.Append(observedClass.PlayerName);
						}
						else if (GameConsole.DebugMode)
						{
							if (typeof(BasicTrianga).IsAssignableFrom(observedClass.GetType()))
							{
								BasicTrianga bt = (BasicTrianga)observedClass;
								sb.Append(observedClass.AIActionMode.ToString());
								sb.Append(", Stuck: ");
								sb.Append(bt.GetStuck().ToString());
								if (bt.GetAIEnemy())
								{
									sb.Append("; Seen:");
									sb.Append(bt.GetSeenPlayer(bt.GetAIEnemy()).ToString());
								}
							}
						}
						else
						{
							sb.Append(observedClass.PlayerName);
						}
						if (!playerName.text.Equals(sb.ToString()))
							playerName.text = sb.ToString();
					}
				}
				// Reused by the slider and text below. The slider eases on unscaled time, so it
				// keeps moving when timeScale is 0.
				float wetPercentage = observedClass.getWet01();
				//Health Bar
				if ( healthSlider )
				{
					healthSlider.value = Mathf.Lerp(healthSlider.value, Mathf.Clamp01(wetPercentage), 5 * Time.unscaledDeltaTime);
					healthSlider.interactable = observedClass.getWet01() > 0f;
				}
				//Health Text
				if ( textHealth )
				{
					// Empty at 0, yellow up to 50 %, red above. The "00%" format multiplies by
					// 100, so 0.37 shows as "37%" and 1 as "100%".
					if ( wetPercentage > 0f )
					{
						Color textColor = Color.yellow;
						if ( wetPercentage > 0.5f )
						{
							textColor = Color.red;
						}
						textHealth.text = Utils.RichTextColorWrapper( Mathf.Clamp01(wetPercentage).ToString("00%"), textColor );
					}else
						textHealth.text = string.Empty;
				}
				Rect displayArea = new Rect( ObservingCamera.pixelWidth * 4 / 5, ObservingCamera.pixelHeight / 2, ObservingCamera.pixelWidth / 5, ObservingCamera.pixelHeight / 2 );
				//Crosshair
				if (observedClass.getWeapon() && observedClass.getWet01() < 1f)
				{
					//Weapon HUD
					Vector3 crosshairPos = ObservingCamera.WorldToScreenPoint(observedClass.getWeapon().transform.position);

					//HUD offset on screen.
					Vector3 hudWeaponPos = new Vector2( ObservingCamera.pixelWidth - 450, ObservingCamera.pixelHeight - 50 );
					// A fully wet character takes the else branch, just like one without a weapon.
					Weapon weapon = observedClass.getWeapon();
					if (weaponAmmo)
					{
						// Shown as current ammo over capacity, for example "12/30".
						weaponAmmo.text = weapon.getAmmoCount().ToString() + "/" + weapon.ammo.ToString();
					}
					if (weaponAmmoSlider)
					{
						// When not reloading, the slider tracks the ammo fraction: 12 of 30 gives
						// 0.4. It eases toward it unless it sits 0.9 or more above the target,
						// then it snaps. During a reload it rises by the missing fraction per
						// reloadTime: 18 of 30 missing and reloadTime 2 give 0.6 / 2 = 0.3 per
						// second. reloadTime > 0 guards that division.
						if (!weapon.isReloading())
						{
							//Update the slide value
							float amount = (float)weapon.getAmmoCount() / weapon.ammo;
							if ( weaponAmmoSlider.value - amount < 0.9f )
								weaponAmmoSlider.value = Mathf.Lerp(weaponAmmoSlider.value, amount, 10f * Time.unscaledDeltaTime );
							else
								weaponAmmoSlider.value = amount;
							
						}
						else if (weapon.reloadTime > 0)
						{
							//Reset the reload slide value
							var newAmount = (float)(weapon.ammo - weapon.getAmmoCount())/weapon.ammo;
							var loadUnit = newAmount / weapon.reloadTime;
							weaponAmmoSlider.value = Mathf.Clamp01(weaponAmmoSlider.value + (loadUnit * Time.deltaTime));
						}
					}
					hudWeaponPos.x = Mathf.Lerp(crosshairPos.x, hudWeaponPos.x, 0.5f);
					//Crosshair
					if (crosshar)
					{
						// In a networked session only the local player's own character gets a
						// crosshair; offline, any observed character does.
						if (Network.isServer || Network.isClient)
						{
							if ( observedClass == netstart.myCharacter )
								crosshar.enabled = !Cursor.visible;
						} else
							crosshar.enabled = !Cursor.visible;
						// Uses the weapon's own crosshair texture, falling back to
						// defaultCrosshair.
						crosshar.texture = observedClass.getWeapon().crosshair ? observedClass.getWeapon().crosshair : defaultCrosshair;
					}
				}else
				{
					// With no usable weapon the ammo text is cleared, the slider drains toward 0
					// and the crosshair is hidden.
					if ( weaponAmmo && !weaponAmmo.text.Equals( string.Empty ) )
						weaponAmmo.text = string.Empty;
					if (weaponAmmoSlider)
					{
						weaponAmmoSlider.value = Mathf.Lerp(weaponAmmoSlider.value, 0,10 * Time.deltaTime);
					}
					if ( crosshar )
						crosshar.enabled = false;
				}
				//Record
				var record = observedClass.getRecord();
				// Record, team and rank labels are written only when their text changes.
				if ( !playerTakeDown.text.Equals( record.getTakeDown().ToString() ) )
					playerTakeDown.text = record.getTakeDown().ToString();
				if ( !playerStreak.text.Equals( record.getStreak().ToString() ) )
					playerStreak.text = record.getStreak().ToString();
				if ( !playerDefeated.text.Equals( record.getDefeated().ToString() ) )
					playerDefeated.text = record.getDefeated().ToString();
				//Team ID
				if ( !playerTeam.text.Equals( observedClass.team.ToString() ) )
					playerTeam.text = observedClass.team.ToString();
				//Team Ranking
				var rank = Utils.AddOrdinal(  GarlaTo.GameRule.GameRuleBase.CurrentPlayingGameRule.teamManager.GetTeamRank( observedClass.team ) );
				if ( !playerTeamRank.text.Equals( rank ) )
					playerTeamRank.text = rank;
				// Once the countdown falls below 1 s, an invulnerable or fully wet character pins
				// it at 1. After this frame's decrement it is still above 0, so the panel stays
				// open.
				if (hideStatsTime < 1f)
				{
					if (observedClass.IsInvulnerable || observedClass.getWet01() >= 1f)
						hideStatsTime = 1f;
				}
				if (healthBarImage)
				{
					// The fill eases toward wetness, then resets to 0 once it passes 0.95 while
					// fully wet. A fully wet character therefore sees the fill repeatedly rise and
					// reset.
					healthBarImage.fillAmount = Mathf.Lerp(healthBarImage.fillAmount, observedClass.getWet01(),5 * Time.deltaTime);
					if (healthBarImage.fillAmount > 0.95f && observedClass.getWet01() >= 1f)
						healthBarImage.fillAmount = 0;
				}
				if (healthBarIndicator)
				{
					// The z angle eases toward wetness × 359.5°, short of a full turn that
					// localEulerAngles would read back as 0. An all-zero angle is not written
					// back, and rotation errors are logged rather than thrown.
					healthBarIndicator.gameObject.SetActive(observedClass.getWet01() > 0f && !Cursor.visible);
					try{
						Vector3 indicatorAngles = healthBarIndicator.rectTransform.localEulerAngles;
						indicatorAngles.z = Mathf.Lerp(indicatorAngles.z, Mathf.Clamp01(observedClass.getWet01()) * 359.5f, 5 * Time.unscaledDeltaTime);
						if (indicatorAngles.magnitude != 0f)
							healthBarIndicator.rectTransform.localEulerAngles = indicatorAngles;
					}catch(Exception e){
						Debug.LogError("Rotatation problem:\n" + e.ToString(),this);
					}
				}
				// Runs only when the slot count matches the icon children. getWeaponMode is
				// 1-based, so mode 2 drives child 1. Heated takes precedence over reloading, and
				// inactive slots go to Disable. Because the float is eased, a change from Normal 1
				// to Reload 3 passes through 2 on the way.
				if (typeof(BSObjectBehaviour).IsAssignableFrom(observedClass.GetType()) && observedClass.weaponList.Length == weaponList.childCount)
				{
					for (int i = 0; i < observedClass.weaponList.Length; ++ i)
					{
						if (weaponList)
						{
							var weaponAnimator = weaponList.GetChild(i).GetComponent<Animator>();
							if (weaponAnimator)
							{
								//Translate Weapon State to HUD
								WeaponStateHUD weaponState = WeaponStateHUD.Disable;
								if (weaponAnimator.isInitialized && observedClass.getWeaponMode()-1 == i)
								{
									if (!observedClass.getWeapon())
										weaponState = WeaponStateHUD.Normal;
									else if (observedClass.getWeapon().isHeated())
										weaponState = WeaponStateHUD.Heated;
									else if (observedClass.getWeapon().isReloading())
										weaponState = WeaponStateHUD.Reload;
									else
										weaponState = WeaponStateHUD.Normal;

								}
								var beforeState = weaponAnimator.GetFloat("State");
								weaponAnimator.SetFloat("State", Mathf.Lerp(beforeState, (int)weaponState, 5 * Time.unscaledDeltaTime));
							}
						}
					}
				}
			}else
			{
				// With nothing observed the panel closes at once, the bar empties and the canvas
				// animator shows only "Disabled".
				hideStatsTime = 0;
				if (healthBarImage)
					healthBarImage.fillAmount = 0;
				if ( childCanvasAnimator )
				{
					childCanvasAnimator.SetBool("Disabled", true);
					childCanvasAnimator.SetBool("Highlighted", false);
					childCanvasAnimator.SetBool("Pressed", false);
					childCanvasAnimator.SetBool("Normal", false);
				}
			}
			if (healthBarHolder)
			{
				// The holder fills toward 1 while the bar shows at least 0.01 and toward 0
				// otherwise.
				healthBarHolder.fillAmount = Mathf.Lerp(healthBarHolder.fillAmount, healthBarImage.fillAmount < 0.01f ? 0 : 1f, 7 * Time.unscaledDeltaTime);
			}
			if ( crosshar )
				crosshar.enabled &= !GameConsole.NoOnGUI;

			hideStatsTime -= Time.deltaTime;
			if (hideStatsTime <= 0)
			{
				hideStatsTime = 0;
			}

			//Adjust HUD Open/Close animation
			Vector3 statsPanelAngles = new Vector3(0, 0, 0);
			// The panel faces the screen (y 0) while the countdown runs and turns edge-on (y 90)
			// when it ends, easing at 10 × deltaTime. It is deactivated once it passes 80°, so it
			// disappears before fully edge-on.
			if (hideStatsTime > 0)
			{
				statsPanelAngles.y = 0;
			}else
			{
				statsPanelAngles.y = 90;
			}

			playerStatsPanel.localEulerAngles = Vector3.Lerp(playerStatsPanel.localEulerAngles, statsPanelAngles, 10 * Time.deltaTime);
			playerStatsPanel.gameObject.SetActive( playerStatsPanel.localEulerAngles.y < 80 );
		}

		void LateUpdate()
		{
			if ( minimap )
			{
				// Forces the map square using its larger side: (300, 200) becomes (300, 300).
				var tempSize = minimap.sizeDelta;
				if ( tempSize.x > tempSize.y )
					tempSize.y = tempSize.x;
				else
					tempSize.x = tempSize.y;
				if ( minimap.sizeDelta != tempSize ) minimap.sizeDelta = tempSize;
				
				Vector2 playerOffset;
				// Centres on the observed character, or on this HUD's transform when nothing is
				// observed.
				if ( observed )
					playerOffset = ProjectToMap( observed, minimap );
				else
					playerOffset = ProjectToMap( transform, minimap );

				if ( minimapPanel )
				{
					// Vector3.Angle is unsigned, so the sign is taken from which side of world +x
					// the flattened camera forward lies on. Facing +x gives a rotation of +90;
					// facing −x gives −90.
					Vector3 camDirection = Vector3.ProjectOnPlane( camOrbit.transform.forward , Vector3.up );
					if ( Vector3.Angle( camDirection, Vector3.right ) <= 90 )
					{
						minimap.localRotation = Quaternion.Euler( 0, 0, Vector3.Angle( camDirection , Vector3.forward ) );
					}else
						minimap.localRotation = Quaternion.Euler( 0, 0, -Vector3.Angle( camDirection , Vector3.forward ) );
				}

				// Shifts the map along its own rotated axes so the centred point sits on the
				// parent's position.
				var finalPosition = minimap.transform.parent.position - minimap.transform.right * playerOffset.x - minimap.transform.up * playerOffset.y;
				if ( minimap.transform.position != finalPosition )
				{
					minimap.transform.position = finalPosition;
				}
				
				//Create PlayerDot
				if ( dictRadarDot.Values.Count != BasicTrianga.ActiveCharacterCount)
				{
					if (observedClass)
						RefreshObserving();
					var arrayPlayerDot = dictRadarDot.Values.ToArray();
					for (int i = 0; i < arrayPlayerDot.Length; ++ i)
						arrayPlayerDot[i].Dispose();
					dictRadarDot.Clear();
					BasicCharacterBase[] allTrianga = BSStandardCharacter.AllCharactersOfType( typeof(BasicTrianga) );
					for ( int i = 0; i < allTrianga.Length; ++ i )
					{
						// The array is requested by type, so each entry is a BasicTrianga.
						// Dictionary.Add would throw only if a character were listed twice, since
						// the dictionary was just cleared.
						var trianga = (BasicTrianga)allTrianga[i];
						if ( trianga )
						{
							PlayerDot pd = new PlayerDot();
							pd.player = trianga;
							if ( trianga.GetType() == typeof( BasicTrianga ) )
							{
								if ( playerDotPrefab )
								{
									pd.dot = GameObject.Instantiate( playerDotPrefab.gameObject ).GetComponent<Image>();
									pd.dot.transform.SetParent( minimap, false );
								}
							}
							else // Special character such as AI leader
							{
								if ( specialPlayerDotPrefab )
								{
									pd.dot = GameObject.Instantiate( specialPlayerDotPrefab.gameObject ).GetComponent<Image>();
									pd.dot.transform.SetParent( minimap, false );
								}
							}
							if ( playerArrowPrefab )
							{
								pd.arrow = GameObject.Instantiate( playerArrowPrefab.gameObject ).GetComponent<Image>();
								pd.arrow.transform.SetParent( minimap, false );
							}
							dictRadarDot.Add( trianga, pd );
						}
					}
				}
			}

			// For each "Player"-tagged character, caches a 10×10 rect at its collider's top
			// centre, or at its position when it has no collider. OnGUI reads these positions,
			// computed after Update has run.
			if (observedClass)
			{
				for (int i=0; i< listObservingPlayers.Length; ++i)
				{
					if (listObservingPlayers[i])
					{
						GameObject obj = listObservingPlayers[i].gameObject;
						if (!dictDisplayRect.ContainsKey(obj))
						{
							dictDisplayRect.Add(obj, new Rect());
						}
						var collider = listObservingPlayers[i].ColliderComponent;
						Vector3 upperBound = collider ? Utils.GetBoundPoint(collider, Utils.BoundPosition.UPPER_CENTER) : obj.transform.position;
						dictDisplayRect[obj] = GetDrawLabelRect(upperBound, 10, 10);
					}
				}
			}
		}

		public void AddDroplet(int number)
		{
			if (waterDropletManager)
				waterDropletManager.AddDroplet(number);
		}

		/// <summary>
		/// Unity can call this several times per frame, once per GUI event, so the styles and lists
		/// below are rebuilt on each call.
		/// </summary>
		void OnGUI()
		{
			if ( GameConsole.NoOnGUI )
				return;
			
			if ( disableGUI)
				return;
			
			if (guiSkin && !disableGUI)
			{
				GUI.skin = guiSkin;
			}

			if (!ObservingCamera)
				return;
			
			if (observedClass)
			{
				//Player Display
				GUIStyle myBoxStyle = new GUIStyle(GUI.skin.box);
				myBoxStyle.alignment = TextAnchor.MiddleCenter;
				GUIStyle textStyle = new GUIStyle(GUI.skin.label);
				textStyle.alignment = TextAnchor.MiddleCenter;

				// Shown only while playing with the cursor hidden and on a real team; spawnPos is
				// indexed team − 1, so team 1 reads entry 0. The label sits half the base's height
				// above its position and shows distance as "00.0", so 5.5 shows as "05.5".
				if ( !Cursor.visible && observedClass.team > 0 )
				{
					var targetBase = MapSettings.Instance.spawnPos[ observedClass.team - 1];

					string content;
					content = "<b>Your Base\n<Team " + observedClass.team + ">\n" + Vector3.Distance( targetBase.transform.position , observedClass.transform.position ).ToString("00.0") + "</b>";
					DrawLabelInfo( targetBase.transform.position + targetBase.transform.up * targetBase.transform.lossyScale.y / 2, new GUIContent( Utils.RichTextColorWrapper( content , "green" ) ) , textStyle ,200, 50 );
				}
				// Collects every object around poles belonging to the observed character's team;
				// each may be a character, an item, both or neither.
				List<GameObject> items = new List<GameObject>( );
				foreach ( var poleItem in PoleItem.AllItem(observedClass.team))
				{
					items.AddRange( poleItem.SurroundingObjects );
				}

				for ( int i = 0; i < items.Count; i++ )
				{
					var item = items[i];
					if ( item )
					{
						var bt = BSObjectBehaviour.GetBehaviourFromGameObject<BasicTrianga>( item );
						var itemClass = BSObjectBehaviour.GetBehaviourFromGameObject<Item>( item );
						Vector3 nametagPos = item.transform.position;
						Vector3 pointerPos = item.transform.position + item.transform.up * 10;
						Collider itemCollider = item.GetComponent<Collider>();
						if ( itemCollider )
						{
							pointerPos = itemCollider.bounds.center;
							pointerPos.y = itemCollider.bounds.max.y;
						}
						Rect labelRect = GetDrawLabelRect( nametagPos, 300, 50 );
						if ( bt )
						{
							// Enemies that are not fully wet are labelled with team, name (the
							// GameObject name for AI) and distance.
							if ( bt.getWet01() < 1f && !bt.IsSameTeam ( observedClass.team ) )
								GUI.Label( labelRect, new GUIContent(Utils.RichTextColorWrapper( "<b>Team: " + bt.team + "\n" + ( bt.controlledByAI ? bt.name : bt.PlayerName ) + "\n" + Vector3.Distance(observedClass.transform.position, item.transform.position).ToString("00") + "</b>", "brown")) , textStyle );
							// A character without a dot from LateUpdate (or with no minimap) has none
							// to keep shown.
							PlayerDot pd;
							if ( dictRadarDot.TryGetValue( bt.gameObject, out pd ) )
								pd.alwaysShown = true;
						}
						
						// Items are labelled with their owner's name: PlayerName for a
						// BasicTrianga, otherwise the root object's name. Items with no root and
						// the observed character's own items are skipped.
						if (itemClass && itemClass.getRoot() != observedClass.gameObject && itemClass.getRoot())
						{
							GUI.Label( labelRect, new GUIContent( Utils.RichTextColorWrapper( "<b>" + (  typeof(BasicTrianga).IsAssignableFrom(itemClass.getRootClass().GetType()) ? ((BasicTrianga)itemClass.getRootClass()).PlayerName : itemClass.getRoot().name ) + "'s item" + "\n" + Vector3.Distance(observedClass.transform.position , item.transform.position).ToString("00") + "</b>", Color.magenta)) , textStyle );
						}
					}
				}
				if (listObservingPlayers != null)
				{
					for (int i=0; i< listObservingPlayers.Length; ++i)
					{
						// Each "Player"-tagged character must be a BasicTrianga or this cast
						// throws.
						var otherPlayer = (BasicTrianga)listObservingPlayers[i];
						// The angle is halved before comparing to the field of view, so with a 60°
						// FOV anything within 120° of forward passes.
						if (otherPlayer && Vector3.Angle(otherPlayer.transform.position - ObservingCamera.transform.position, ObservingCamera.transform.forward) / 2f <= ObservingCamera.fieldOfView && otherPlayer &&
							otherPlayer != observedClass)
						{
							Vector3 upperBound = Utils.GetBoundPoint(otherPlayer.ColliderComponent, Utils.BoundPosition.UPPER_CENTER);
							Rect drawArea;
							// Prefers the rect cached in LateUpdate; otherwise it computes one now
							// and caches it.
							if (dictDisplayRect.ContainsKey(otherPlayer.gameObject))
							{
								drawArea = dictDisplayRect[otherPlayer.gameObject];
							}else
							{
								drawArea = GetDrawLabelRect(upperBound, 10, 10);
								dictDisplayRect.Add(otherPlayer.gameObject, drawArea);
							}
							Color iconColor = new Color(255, 255, 255, 0.5f);
							Rect screenArea = new Rect(0,0,Screen.width, Screen.height);
							// Measured from the label anchor's centre to the screen centre. Labels
							// at least the rescaled label's larger side away get full text, while
							// labels nearer the centre get a compact form.
							float centerDistance = Vector2.Distance( drawArea.center, screenArea.center );

							if (otherPlayer.IsSameTeam(observedClass))
							{
								// Distance is taken from this HUD's transform and capped at the
								// far clip plane; ratio is 1 up close and 0 at the far plane.
								// Example: far 1000 and distance 250 give 0.75, so min (100, 50)
								// and max (300, 50) yield (250, 50).
								float distanceBetweenCam = Vector3.Distance(transform.position, otherPlayer.transform.position);
								if (distanceBetweenCam > ObservingCamera.farClipPlane)
								{
									distanceBetweenCam = ObservingCamera.farClipPlane;
								}
								float ratio = Mathf.Clamp01( (ObservingCamera.farClipPlane - distanceBetweenCam ) / ObservingCamera.farClipPlane );
								var iconSize = ( iconSizeMax - iconSizeMin ) * ratio;
								iconSize += iconSizeMin;

								Color previousColor = GUI.color;
								string teammatename = "";
								if ( otherPlayer.getWet01() < 1f )
								{

									drawArea = CenterRectScale(drawArea, 300, 50);
									if (centerDistance >= Mathf.Max(drawArea.width,drawArea.height))
									{
										GUI.Label (drawArea, new GUIContent( Utils.RichTextColorWrapper( "<b>" + otherPlayer.PlayerName + "\n" + otherPlayer.getTotalWetPercentage().ToString("00") + "%" + "</b>", "lime" ) ) , textStyle);
									}else
									{
										drawArea = CenterRectScale(drawArea, (int)iconSize.x, (int)iconSize.y);	
										GUI.color = iconColor;
										if (otherPlayer.characterData.symbol)
											GUI.DrawTexture(drawArea, otherPlayer.characterData.symbol,ScaleMode.ScaleToFit, true);
										GUI.color = previousColor;
										if (otherPlayer.getWet01() > 0f)
										{
											// Draws the symbol again, clipped to a bottom strip
											// whose height is proportional to wetness. Example:
											// height 50 at 0.4 wet gives a 20-pixel group starting
											// 30 down, with the inner rect shifted −30 so the
											// symbol lines up.
											Rect displayArea = new Rect(drawArea);
											displayArea.height = Mathf.Clamp01(otherPlayer.getWet01()) * drawArea.height;
											displayArea.y += drawArea.height - displayArea.height;
											Rect displayRect = new Rect(drawArea);
											displayRect.position = new Vector2(0, displayArea.height - drawArea.height);
											GUI.BeginGroup(displayArea);
											GUI.Label (displayRect, otherPlayer.characterData.symbol, textStyle);
											GUI.EndGroup();
										}
										GUI.Label (drawArea, new GUIContent( Utils.RichTextColorWrapper( "<b>" + otherPlayer.PlayerName + "</b>", "lime"  ) ) , textStyle);
									}
								}else
								{
									// A fully wet teammate shows its symbol, then either its name
									// and percentage or "Down", depending on distance from the
									// centre.
									drawArea = CenterRectScale(drawArea, (int)iconSize.x, (int)iconSize.y);
									GUI.Label(drawArea, otherPlayer.characterData.symbol, textStyle);

									drawArea = CenterRectScale(drawArea, 300, 50);
									if (centerDistance >= Mathf.Max(drawArea.width,drawArea.height))
									{
										GUI.Label (drawArea, new GUIContent( Utils.RichTextColorWrapper( "<b>" + ( otherPlayer.controlledByAI ? otherPlayer.name : otherPlayer.PlayerName ) + "\n" + otherPlayer.getTotalWetPercentage().ToString("00") + "%" + "</b>", "green" ) ) , textStyle);
									}else
										GUI.Label (drawArea, new GUIContent( "<color=green><b>Down</b></color>") , textStyle);
								}
							}
							else
							{
								// Enemies are labelled only once fully wet and only if the
								// observed character defeated them or assisted.
								PlayerRecord record = otherPlayer.getRecord();

								if (((GameObject)record.getDefeatedBy() == observedClass.gameObject) || ((GameObject)record.getAssistDefeatedBy() == observedClass.gameObject))
								{
									if (otherPlayer.getWet01() >= 1f && otherPlayer != observedClass.gameObject)
									{

										if ((GameObject)record.getDefeatedBy() == observedClass.gameObject)
										{
											drawArea = CenterRectScale(drawArea, 300, 50);
											if (centerDistance >= Mathf.Max(drawArea.width,drawArea.height))
											{
												GUI.Label (drawArea, new GUIContent( Utils.RichTextColorWrapper( "<b>Take down:\n" + ( otherPlayer.controlledByAI ? otherPlayer.name : otherPlayer.PlayerName ) + "</b>", "orange"  ) ) , textStyle);
											}else
											{
												GUI.Label (drawArea, new GUIContent( "<color=orange><b>Take Down</b></color>") , textStyle);
											}
											// The observed character's own takedowns stay visible
											// on the radar.
											PlayerDot pd;
											if ( dictRadarDot.TryGetValue( otherPlayer.gameObject, out pd ) )
												pd.alwaysShown = true;
										}
										else
										{
											drawArea = CenterRectScale(drawArea, 300, 50);
											if (Vector2.Distance( drawArea.center, screenArea.center ) >= Mathf.Max(drawArea.width,drawArea.height))
											{
												GUI.Label (drawArea, new GUIContent( Utils.RichTextColorWrapper( "<b>Assist Take down:\n" + ( otherPlayer.controlledByAI ? otherPlayer.name : otherPlayer.PlayerName ) + "</b>", "yellow"  ) ) , textStyle);
											}else
												GUI.Label (drawArea, new GUIContent( "<color=yellow><b>Assist Take down</b></color>") , textStyle);
										}
									}
								}
							}

							//Draw Speaker icon.
							if ( otherPlayer.isTalking )
							{
								// Rescales whatever rect the branch above left, keeping the
								// speaker icon on the same anchor.
								drawArea = CenterRectScale(drawArea, 200, 30);
								GUI.Label(drawArea, speakerIcon);
							}
						}
						
					}
				}

				if (listObservingSpecialPlayers != null)
				{
					foreach ( var eachPlayer in listObservingSpecialPlayers )
					{
						var otherPlayer = (BasicTrianga)eachPlayer;
						if (otherPlayer != observedClass)
						{
							// Unlike the loop above, this view test compares the full angle to the
							// field of view. The label rect is 300×50, centred over the collider
							// top with x clamped to the screen, and y flipped from screen space to
							// GUI space.
							if (Vector3.Angle(otherPlayer.transform.position - ObservingCamera.transform.position, ObservingCamera.transform.forward) <= ObservingCamera.fieldOfView)
							{
								Vector3 upperBoundOnScreen = ObservingCamera.WorldToScreenPoint(new Vector3(otherPlayer.ColliderComponent.bounds.center.x, otherPlayer.ColliderComponent.bounds.max.y, otherPlayer.ColliderComponent.bounds.center.z) );
								Rect drawArea = new Rect(Mathf.Clamp( upperBoundOnScreen.x - 150 , 0, ObservingCamera.pixelWidth ), ObservingCamera.pixelHeight - upperBoundOnScreen.y - 50, 300, 50);

								// Only the exact BasicMaskMan type is labelled. Attacking shows a
								// takedown call; same nonzero team, escort; team 0, touch; another
								// team, the moving alert; fully wet, objective failed.
								if (otherPlayer.GetType() == typeof(BasicMaskMan))
								{
									BasicMaskMan maskMan = (BasicMaskMan)otherPlayer;
									if (maskMan.getWet01() < 1f)
									{
										if ( maskMan.IsAttacking )
										{
											GUI.Label(drawArea, "<color=red><b>Take " + otherPlayer.name + " down!\n" + maskMan.getTotalWetPercentage().ToString("00") + "%</b></color>", textStyle);
											if ( GameConsole.DebugMode )
											{
												if ( maskMan.GetAIEnemy() )
													DrawLabelInfo( maskMan.transform.position, new GUIContent( maskMan.GetAIEnemy().name + "\n" + maskMan.AIActionMode.ToString() ), textStyle, 200, 50 );
												else
													DrawLabelInfo( maskMan.transform.position, new GUIContent( maskMan.AIActionMode.ToString() ), textStyle, 200, 50 );
											}
											
										}
										else
										{
											if ( maskMan.team == observedClass.team && maskMan.team != 0 )
											{
												GUI.Label(drawArea, "<color=cyan><b>Escort " + otherPlayer.name + " to your base!\n" + maskMan.getTotalWetPercentage().ToString("00") + "%</b></color>", textStyle);
											}else
											{
												if ( maskMan.team == 0 )
												{
													GUI.Label(drawArea, "<color=yellow><b>Quick!!! GO TOUCH " + otherPlayer.name + " NOW!\n" + maskMan.getTotalWetPercentage().ToString("00") + "%</b></color>", textStyle);

												}else
													GUI.Label(drawArea, "<color=red><b>SBOT IS MOVING!!!\nQUICKLY!!! GO TOUCH " + otherPlayer.name + " NOW!\n" + maskMan.getTotalWetPercentage().ToString("00") + "%</b></color>", textStyle);

											}
											
										}
									}
									else
									{
										GUI.Label(drawArea, "<color=red><b>Objective Failed:\n" + otherPlayer.name + " is Wet...</b></color>", textStyle);
									}
								}
								Vector3 upperBoundOnScreen2 = ObservingCamera.WorldToScreenPoint(otherPlayer.transform.position);
								upperBoundOnScreen2.x = Mathf.Lerp( upperBoundOnScreen2.x , drawArea.x, 0.2f );
							}
						}
					}
				}

				if (observedClass.getWet01() >= 1f)
				{
					// When the observed character is fully wet, its defeater is labelled if that
					// defeater is exactly a BasicTrianga within the view angle, and its radar dot
					// is flagged to stay shown.
					GameObject killer = (GameObject)observedClass.getRecord().getDefeatedBy();
					if ( killer )
					{
						BasicTrianga killerCharacter = killer.GetComponent<BasicTrianga>();
						if (killerCharacter && killerCharacter.GetType() == typeof(BasicTrianga) && Vector3.Angle(killer.transform.position - ObservingCamera.transform.position, ObservingCamera.transform.forward) <= ObservingCamera.fieldOfView)
						{
							
							Vector3 upperBoundOnScreen = ObservingCamera.WorldToScreenPoint(new Vector3(killerCharacter.ColliderComponent.bounds.center.x, killerCharacter.ColliderComponent.bounds.max.y, killerCharacter.ColliderComponent.bounds.center.z) );
							Rect drawArea = new Rect(Mathf.Clamp( upperBoundOnScreen.x - 100 , 0, ObservingCamera.pixelWidth ), ObservingCamera.pixelHeight - upperBoundOnScreen.y - 30, 200, 30);
							GUI.Label(drawArea, "<color=red><b>Defeated by:\n" + killer.name + "</b></color>", textStyle);
							Vector3 upperBoundOnScreen2 = ObservingCamera.WorldToScreenPoint(killer.transform.position);
							upperBoundOnScreen2.x = Mathf.Lerp( upperBoundOnScreen2.x , drawArea.x, 0.2f );
							PlayerDot pd;
							if ( dictRadarDot.TryGetValue( killer, out pd ) && pd != null )
								pd.alwaysShown = true;
						}
					}
				}
			}
		}
	}
}
