using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.InputSystem.Utilities;
using TMPro;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;
using FMODUnity;
using FMOD.Studio;
using System.IO;
using Object = System.Object;
using STOP_MODE = FMOD.Studio.STOP_MODE;
using Random = UnityEngine.Random;
using UnityEngine.Localization.Settings;

public class GameInputManager : MonoBehaviour
{
	// Token: 0x0400368B RID: 13963
	public PlayerInput PlayerInput;

	// Token: 0x0400368C RID: 13964
	private static bool _isRebinding;

	// Token: 0x0400368D RID: 13965
	private static bool _wasRebinding;

	// Token: 0x0400368F RID: 13967
	private bool _leftTriggerDown;

	// Token: 0x04003690 RID: 13968
	private bool _rightTriggerDown;

	// Token: 0x04003691 RID: 13969
	public static string XboxControllerDeviceName = "XInputControllerWindows:/XInputControllerWindows";

	// Token: 0x04003692 RID: 13970
	public static string PlaystationControllerDeviceName = "DualShock4GamepadHID:/DualShock4GamepadHID";

	// Token: 0x04003693 RID: 13971
	public static string PlaystationControllerDualSense = "DualSenseGamepadHID:/DualSenseGamepadHID";

	// Token: 0x04003694 RID: 13972
	public static string SwitchControllerDeviceName = "SwitchProControllerHID:/SwitchProControllerHID";

	// Token: 0x0400369E RID: 13982
	private float _betweenTriggerClick = 0.1f;

	// Token: 0x0400369F RID: 13983
	private float _waitAfterFirstTriggerClick = 0.5f;

	// Token: 0x040036A0 RID: 13984
	private float _lastTrigger;

	// Token: 0x040036A1 RID: 13985
	private float _afterRebind;
	/// <summary>
	/// Cooldown in unscaled seconds after a rebind ends. During it the four trigger-cycle handlers
	/// return early.
	/// </summary>
	private float _waitAfterRebind = 1f;

	// Token: 0x040036A2 RID: 13986
	private bool _pastSecondTrigger;

	// Token: 0x040036A3 RID: 13987
	public static GameInputManager Instance;
	/// <summary>
	/// Holds the last UI module given the scroll step, so the step is set once per module change
	/// rather than every frame.
	/// </summary>
	private UnityEngine.InputSystem.UI.InputSystemUIInputModule _prevInputModule;

	private Dictionary<string, string> KeyboardStrings;

	private Dictionary<string, string> KeyboardChineseStrings;

	private Dictionary<string, string> GamepadStrings;

	private Dictionary<string, string> SteamDeckStrings;

	private Dictionary<string, string> SwitchStrings;

	private Dictionary<string, string> SwitchProStrings;

	private Dictionary<string, string> PlaystationStrings;
	
	// Token: 0x1700097D RID: 2429
	// (get) Token: 0x0600272E RID: 10030 RVA: 0x00110018 File Offset: 0x0010E218
	// (set) Token: 0x0600272F RID: 10031 RVA: 0x00110028 File Offset: 0x0010E228
	public static bool MainMenuPressed { get; private set; }

	// Token: 0x1700097E RID: 2430
	// (get) Token: 0x06002730 RID: 10032 RVA: 0x00110030 File Offset: 0x0010E230
	// (set) Token: 0x06002731 RID: 10033 RVA: 0x00110040 File Offset: 0x0010E240
	public static bool CloseMenuPressed { get; private set; }

	// Token: 0x1700097F RID: 2431
	// (get) Token: 0x06002732 RID: 10034 RVA: 0x00110048 File Offset: 0x0010E248
	// (set) Token: 0x06002733 RID: 10035 RVA: 0x00110058 File Offset: 0x0010E258
	public static bool SkipCutsceneDown { get; private set; }

	// Token: 0x17000980 RID: 2432
	// (get) Token: 0x06002734 RID: 10036 RVA: 0x00110060 File Offset: 0x0010E260
	// (set) Token: 0x06002735 RID: 10037 RVA: 0x00110070 File Offset: 0x0010E270
	public static bool InteractPressed { get; private set; }

	// Token: 0x17000981 RID: 2433
	// (get) Token: 0x06002736 RID: 10038 RVA: 0x00110078 File Offset: 0x0010E278
	// (set) Token: 0x06002737 RID: 10039 RVA: 0x00110088 File Offset: 0x0010E288
	public static bool CycleLeftPressed { get; private set; }

	// Token: 0x17000982 RID: 2434
	// (get) Token: 0x06002738 RID: 10040 RVA: 0x00110090 File Offset: 0x0010E290
	// (set) Token: 0x06002739 RID: 10041 RVA: 0x001100A0 File Offset: 0x0010E2A0
	public static bool CycleRightPressed { get; private set; }

	// Token: 0x17000983 RID: 2435
	// (get) Token: 0x0600273A RID: 10042 RVA: 0x001100A8 File Offset: 0x0010E2A8
	// (set) Token: 0x0600273B RID: 10043 RVA: 0x001100B8 File Offset: 0x0010E2B8
	public static bool QuestPressed { get; private set; }

	// Token: 0x17000984 RID: 2436
	// (get) Token: 0x0600273C RID: 10044 RVA: 0x001100C0 File Offset: 0x0010E2C0
	// (set) Token: 0x0600273D RID: 10045 RVA: 0x001100D0 File Offset: 0x0010E2D0
	public static bool OpenTabbedMenuPressed { get; private set; }

	// Token: 0x17000985 RID: 2437
	// (get) Token: 0x0600273E RID: 10046 RVA: 0x001100D8 File Offset: 0x0010E2D8
	// (set) Token: 0x0600273F RID: 10047 RVA: 0x001100E8 File Offset: 0x0010E2E8
	public static Vector2 LeftStick { get; private set; }

	// Token: 0x17000986 RID: 2438
	// (get) Token: 0x06002740 RID: 10048 RVA: 0x001100F0 File Offset: 0x0010E2F0
	// (set) Token: 0x06002741 RID: 10049 RVA: 0x00110100 File Offset: 0x0010E300
	public static Vector2 RightStick { get; private set; }

	// Token: 0x17000987 RID: 2439
	// (get) Token: 0x06002742 RID: 10050 RVA: 0x00110108 File Offset: 0x0010E308
	// (set) Token: 0x06002743 RID: 10051 RVA: 0x00110118 File Offset: 0x0010E318
	public static bool GamepadActive { get; private set; }

	// Token: 0x17000988 RID: 2440
	// (get) Token: 0x06002744 RID: 10052 RVA: 0x00110120 File Offset: 0x0010E320
	// (set) Token: 0x06002745 RID: 10053 RVA: 0x00110130 File Offset: 0x0010E330
	public static bool SwitchedControlScheme { get; private set; }

	// Token: 0x17000989 RID: 2441
	// (get) Token: 0x06002746 RID: 10054 RVA: 0x00110138 File Offset: 0x0010E338
	// (set) Token: 0x06002747 RID: 10055 RVA: 0x00110148 File Offset: 0x0010E348
	public static bool ItemInteractPressed { get; private set; }

	// Token: 0x1700098A RID: 2442
	// (get) Token: 0x06002748 RID: 10056 RVA: 0x00110150 File Offset: 0x0010E350
	// (set) Token: 0x06002749 RID: 10057 RVA: 0x00110160 File Offset: 0x0010E360
	public static bool EmoteWheelPressed { get; private set; }

	// Token: 0x1700098B RID: 2443
	// (get) Token: 0x0600274A RID: 10058 RVA: 0x00110168 File Offset: 0x0010E368
	// (set) Token: 0x0600274B RID: 10059 RVA: 0x00110178 File Offset: 0x0010E378
	public static bool MapPressed { get; private set; }

	// Token: 0x1700098C RID: 2444
	// (get) Token: 0x0600274C RID: 10060 RVA: 0x00110180 File Offset: 0x0010E380
	// (set) Token: 0x0600274D RID: 10061 RVA: 0x00110190 File Offset: 0x0010E390
	public static bool InventoryPressed { get; private set; }

	// Token: 0x1700098D RID: 2445
	// (get) Token: 0x0600274E RID: 10062 RVA: 0x00110198 File Offset: 0x0010E398
	// (set) Token: 0x0600274F RID: 10063 RVA: 0x001101A8 File Offset: 0x0010E3A8
	public static bool FamilyPressed { get; private set; }

	// Token: 0x1700098E RID: 2446
	// (get) Token: 0x06002750 RID: 10064 RVA: 0x001101B0 File Offset: 0x0010E3B0
	// (set) Token: 0x06002751 RID: 10065 RVA: 0x001101C0 File Offset: 0x0010E3C0
	public static bool RotatePressed { get; private set; }

	// Token: 0x1700098F RID: 2447
	// (get) Token: 0x06002752 RID: 10066 RVA: 0x001101C8 File Offset: 0x0010E3C8
	// (set) Token: 0x06002753 RID: 10067 RVA: 0x001101D8 File Offset: 0x0010E3D8
	public static bool ScrollConditionsPressed { get; private set; }

	// Token: 0x17000990 RID: 2448
	// (get) Token: 0x06002754 RID: 10068 RVA: 0x001101E0 File Offset: 0x0010E3E0
	// (set) Token: 0x06002755 RID: 10069 RVA: 0x001101F0 File Offset: 0x0010E3F0
	public static bool AnyInput { get; private set; }

	// Token: 0x17000991 RID: 2449
	// (get) Token: 0x06002756 RID: 10070 RVA: 0x001101F8 File Offset: 0x0010E3F8
	// (set) Token: 0x06002757 RID: 10071 RVA: 0x00110208 File Offset: 0x0010E408
	public static bool CloseOverride { get; private set; }

	// Token: 0x17000992 RID: 2450
	// (get) Token: 0x06002758 RID: 10072 RVA: 0x00110210 File Offset: 0x0010E410
	// (set) Token: 0x06002759 RID: 10073 RVA: 0x00110220 File Offset: 0x0010E420
	public static bool DeveloperMode { get; private set; }

	// Token: 0x17000993 RID: 2451
	// (get) Token: 0x0600275A RID: 10074 RVA: 0x00110228 File Offset: 0x0010E428
	// (set) Token: 0x0600275B RID: 10075 RVA: 0x00110238 File Offset: 0x0010E438
	public static bool DebugSlower { get; private set; }

	// Token: 0x17000994 RID: 2452
	// (get) Token: 0x0600275C RID: 10076 RVA: 0x00110240 File Offset: 0x0010E440
	// (set) Token: 0x0600275D RID: 10077 RVA: 0x00110250 File Offset: 0x0010E450
	public static bool DebugFaster { get; private set; }

	// Token: 0x17000995 RID: 2453
	// (get) Token: 0x0600275E RID: 10078 RVA: 0x00110258 File Offset: 0x0010E458
	// (set) Token: 0x0600275F RID: 10079 RVA: 0x00110268 File Offset: 0x0010E468
	public static bool DebugBuildingMenu { get; private set; }

	// Token: 0x17000996 RID: 2454
	// (get) Token: 0x06002760 RID: 10080 RVA: 0x00110270 File Offset: 0x0010E470
	// (set) Token: 0x06002761 RID: 10081 RVA: 0x00110280 File Offset: 0x0010E480
	public static bool DebugRandomMarry { get; private set; }

	// Token: 0x17000997 RID: 2455
	// (get) Token: 0x06002762 RID: 10082 RVA: 0x00110288 File Offset: 0x0010E488
	// (set) Token: 0x06002763 RID: 10083 RVA: 0x00110298 File Offset: 0x0010E498
	public static bool DebugRandomLeave { get; private set; }

	// Token: 0x17000998 RID: 2456
	// (get) Token: 0x06002764 RID: 10084 RVA: 0x001102A0 File Offset: 0x0010E4A0
	// (set) Token: 0x06002765 RID: 10085 RVA: 0x001102B0 File Offset: 0x0010E4B0
	public static bool DebugPillars { get; private set; }

	// Token: 0x17000999 RID: 2457
	// (get) Token: 0x06002766 RID: 10086 RVA: 0x001102B8 File Offset: 0x0010E4B8
	// (set) Token: 0x06002767 RID: 10087 RVA: 0x001102C8 File Offset: 0x0010E4C8
	public static bool DebugRandomRelationships { get; private set; }

	// Token: 0x1700099A RID: 2458
	// (get) Token: 0x06002768 RID: 10088 RVA: 0x001102D0 File Offset: 0x0010E4D0
	// (set) Token: 0x06002769 RID: 10089 RVA: 0x001102E0 File Offset: 0x0010E4E0
	public static bool DebugIgnoreShopHours { get; private set; }

	// Token: 0x1700099B RID: 2459
	// (get) Token: 0x0600276A RID: 10090 RVA: 0x001102E8 File Offset: 0x0010E4E8
	// (set) Token: 0x0600276B RID: 10091 RVA: 0x001102F8 File Offset: 0x0010E4F8
	public static bool MouseClick { get; private set; }

	// Token: 0x1700099C RID: 2460
	// (get) Token: 0x0600276C RID: 10092 RVA: 0x00110300 File Offset: 0x0010E500
	// (set) Token: 0x0600276D RID: 10093 RVA: 0x00110310 File Offset: 0x0010E510
	public static bool F1 { get; private set; }

	// Token: 0x1700099D RID: 2461
	// (get) Token: 0x0600276E RID: 10094 RVA: 0x00110318 File Offset: 0x0010E518
	// (set) Token: 0x0600276F RID: 10095 RVA: 0x00110328 File Offset: 0x0010E528
	public static bool F2 { get; private set; }

	// Token: 0x1700099E RID: 2462
	// (get) Token: 0x06002770 RID: 10096 RVA: 0x00110330 File Offset: 0x0010E530
	// (set) Token: 0x06002771 RID: 10097 RVA: 0x00110340 File Offset: 0x0010E540
	public static bool F3 { get; private set; }

	// Token: 0x1700099F RID: 2463
	// (get) Token: 0x06002772 RID: 10098 RVA: 0x00110348 File Offset: 0x0010E548
	// (set) Token: 0x06002773 RID: 10099 RVA: 0x00110358 File Offset: 0x0010E558
	public static bool F4 { get; private set; }

	// Token: 0x170009A0 RID: 2464
	// (get) Token: 0x06002774 RID: 10100 RVA: 0x00110360 File Offset: 0x0010E560
	// (set) Token: 0x06002775 RID: 10101 RVA: 0x00110370 File Offset: 0x0010E570
	public static bool F5 { get; private set; }

	// Token: 0x170009A1 RID: 2465
	// (get) Token: 0x06002776 RID: 10102 RVA: 0x00110378 File Offset: 0x0010E578
	// (set) Token: 0x06002777 RID: 10103 RVA: 0x00110388 File Offset: 0x0010E588
	public static bool F6 { get; private set; }

	// Token: 0x170009A2 RID: 2466
	// (get) Token: 0x06002778 RID: 10104 RVA: 0x00110390 File Offset: 0x0010E590
	// (set) Token: 0x06002779 RID: 10105 RVA: 0x001103A0 File Offset: 0x0010E5A0
	public static bool F7 { get; private set; }

	// Token: 0x170009A3 RID: 2467
	// (get) Token: 0x0600277A RID: 10106 RVA: 0x001103A8 File Offset: 0x0010E5A8
	// (set) Token: 0x0600277B RID: 10107 RVA: 0x001103B8 File Offset: 0x0010E5B8
	public static bool F8 { get; private set; }

	// Token: 0x170009A4 RID: 2468
	// (get) Token: 0x0600277C RID: 10108 RVA: 0x001103C0 File Offset: 0x0010E5C0
	// (set) Token: 0x0600277D RID: 10109 RVA: 0x001103D0 File Offset: 0x0010E5D0
	public static bool F9 { get; private set; }

	// Token: 0x170009A5 RID: 2469
	// (get) Token: 0x0600277E RID: 10110 RVA: 0x001103D8 File Offset: 0x0010E5D8
	// (set) Token: 0x0600277F RID: 10111 RVA: 0x001103E8 File Offset: 0x0010E5E8
	public static bool F10 { get; private set; }

	// Token: 0x170009A6 RID: 2470
	// (get) Token: 0x06002780 RID: 10112 RVA: 0x001103F0 File Offset: 0x0010E5F0
	// (set) Token: 0x06002781 RID: 10113 RVA: 0x00110400 File Offset: 0x0010E600
	public static bool F11 { get; private set; }

	// Token: 0x170009A7 RID: 2471
	// (get) Token: 0x06002782 RID: 10114 RVA: 0x00110408 File Offset: 0x0010E608
	// (set) Token: 0x06002783 RID: 10115 RVA: 0x00110418 File Offset: 0x0010E618
	public static bool F12 { get; private set; }

	// Token: 0x170009A8 RID: 2472
	// (get) Token: 0x06002784 RID: 10116 RVA: 0x00110420 File Offset: 0x0010E620
	// (set) Token: 0x06002785 RID: 10117 RVA: 0x00110430 File Offset: 0x0010E630
	public static bool DebugVillagerInfo { get; private set; }

	// Token: 0x170009A9 RID: 2473
	// (get) Token: 0x06002786 RID: 10118 RVA: 0x00110438 File Offset: 0x0010E638
	// (set) Token: 0x06002787 RID: 10119 RVA: 0x00110448 File Offset: 0x0010E648
	public static bool VillagerTab { get; private set; }

	// Token: 0x170009AA RID: 2474
	// (get) Token: 0x06002788 RID: 10120 RVA: 0x00110450 File Offset: 0x0010E650
	// (set) Token: 0x06002789 RID: 10121 RVA: 0x00110460 File Offset: 0x0010E660
	public static bool TutorialTab { get; private set; }

	// Token: 0x170009AB RID: 2475
	// (get) Token: 0x0600278A RID: 10122 RVA: 0x00110468 File Offset: 0x0010E668
	// (set) Token: 0x0600278B RID: 10123 RVA: 0x00110478 File Offset: 0x0010E678
	public static bool Enter { get; private set; }

	// Token: 0x170009AC RID: 2476
	// (get) Token: 0x0600278C RID: 10124 RVA: 0x00110480 File Offset: 0x0010E680
	// (set) Token: 0x0600278D RID: 10125 RVA: 0x00110490 File Offset: 0x0010E690
	public static bool Tab { get; private set; }

	// Token: 0x170009AD RID: 2477
	// (get) Token: 0x0600278E RID: 10126 RVA: 0x00110498 File Offset: 0x0010E698
	// (set) Token: 0x0600278F RID: 10127 RVA: 0x001104A8 File Offset: 0x0010E6A8
	public static bool Alpha1 { get; private set; }

	// Token: 0x170009AE RID: 2478
	// (get) Token: 0x06002790 RID: 10128 RVA: 0x001104B0 File Offset: 0x0010E6B0
	// (set) Token: 0x06002791 RID: 10129 RVA: 0x001104C0 File Offset: 0x0010E6C0
	public static bool Alpha2 { get; private set; }

	// Token: 0x170009AF RID: 2479
	// (get) Token: 0x06002792 RID: 10130 RVA: 0x001104C8 File Offset: 0x0010E6C8
	// (set) Token: 0x06002793 RID: 10131 RVA: 0x001104D8 File Offset: 0x0010E6D8
	public static bool Alpha3 { get; private set; }

	// Token: 0x170009B0 RID: 2480
	// (get) Token: 0x06002794 RID: 10132 RVA: 0x001104E0 File Offset: 0x0010E6E0
	// (set) Token: 0x06002795 RID: 10133 RVA: 0x001104F0 File Offset: 0x0010E6F0
	public static bool Alpha4 { get; private set; }

	// Token: 0x170009B1 RID: 2481
	// (get) Token: 0x06002796 RID: 10134 RVA: 0x001104F8 File Offset: 0x0010E6F8
	// (set) Token: 0x06002797 RID: 10135 RVA: 0x00110508 File Offset: 0x0010E708
	public static bool Alpha5 { get; private set; }

	// Token: 0x170009B2 RID: 2482
	// (get) Token: 0x06002798 RID: 10136 RVA: 0x00110510 File Offset: 0x0010E710
	// (set) Token: 0x06002799 RID: 10137 RVA: 0x00110520 File Offset: 0x0010E720
	public static bool Alpha6 { get; private set; }

	// Token: 0x170009B3 RID: 2483
	// (get) Token: 0x0600279A RID: 10138 RVA: 0x00110528 File Offset: 0x0010E728
	// (set) Token: 0x0600279B RID: 10139 RVA: 0x00110538 File Offset: 0x0010E738
	public static bool Alpha7 { get; private set; }

	// Token: 0x170009B4 RID: 2484
	// (get) Token: 0x0600279C RID: 10140 RVA: 0x00110540 File Offset: 0x0010E740
	// (set) Token: 0x0600279D RID: 10141 RVA: 0x00110550 File Offset: 0x0010E750
	public static bool Alpha8 { get; private set; }

	// Token: 0x170009B5 RID: 2485
	// (get) Token: 0x0600279E RID: 10142 RVA: 0x00110558 File Offset: 0x0010E758
	// (set) Token: 0x0600279F RID: 10143 RVA: 0x00110568 File Offset: 0x0010E768
	public static bool Alpha9 { get; private set; }

	// Token: 0x170009B6 RID: 2486
	// (get) Token: 0x060027A0 RID: 10144 RVA: 0x00110570 File Offset: 0x0010E770
	// (set) Token: 0x060027A1 RID: 10145 RVA: 0x00110580 File Offset: 0x0010E780
	public static bool Alpha0 { get; private set; }

	// Token: 0x170009B7 RID: 2487
	// (get) Token: 0x060027A2 RID: 10146 RVA: 0x00110588 File Offset: 0x0010E788
	// (set) Token: 0x060027A3 RID: 10147 RVA: 0x00110598 File Offset: 0x0010E798
	public static bool DebugChangeWeather { get; private set; }

	// Token: 0x170009B8 RID: 2488
	// (get) Token: 0x060027A4 RID: 10148 RVA: 0x001105A0 File Offset: 0x0010E7A0
	// (set) Token: 0x060027A5 RID: 10149 RVA: 0x001105B0 File Offset: 0x0010E7B0
	public static bool DebugCollectAll { get; private set; }

	// Token: 0x170009B9 RID: 2489
	// (get) Token: 0x060027A6 RID: 10150 RVA: 0x001105B8 File Offset: 0x0010E7B8
	// (set) Token: 0x060027A7 RID: 10151 RVA: 0x001105C8 File Offset: 0x0010E7C8
	public static bool DebugAllBirds { get; private set; }

	// Token: 0x170009BA RID: 2490
	// (get) Token: 0x060027A8 RID: 10152 RVA: 0x001105D0 File Offset: 0x0010E7D0
	// (set) Token: 0x060027A9 RID: 10153 RVA: 0x001105E0 File Offset: 0x0010E7E0
	public static bool DebugAllDialogs { get; private set; }

	// Token: 0x170009BB RID: 2491
	// (get) Token: 0x060027AA RID: 10154 RVA: 0x001105E8 File Offset: 0x0010E7E8
	// (set) Token: 0x060027AB RID: 10155 RVA: 0x001105F8 File Offset: 0x0010E7F8
	public static bool DebugDialogUsage { get; private set; }

	// Token: 0x170009BC RID: 2492
	// (get) Token: 0x060027AC RID: 10156 RVA: 0x00110600 File Offset: 0x0010E800
	// (set) Token: 0x060027AD RID: 10157 RVA: 0x00110610 File Offset: 0x0010E810
	public static bool DebugGainSkills { get; private set; }

	// Token: 0x170009BD RID: 2493
	// (get) Token: 0x060027AE RID: 10158 RVA: 0x00110618 File Offset: 0x0010E818
	// (set) Token: 0x060027AF RID: 10159 RVA: 0x00110628 File Offset: 0x0010E828
	public static bool DebugClearJunk { get; private set; }

	// Token: 0x170009BE RID: 2494
	// (get) Token: 0x060027B0 RID: 10160 RVA: 0x00110630 File Offset: 0x0010E830
	// (set) Token: 0x060027B1 RID: 10161 RVA: 0x00110640 File Offset: 0x0010E840
	public static bool DebugSetFishing { get; private set; }

	// Token: 0x170009BF RID: 2495
	// (get) Token: 0x060027B2 RID: 10162 RVA: 0x00110648 File Offset: 0x0010E848
	// (set) Token: 0x060027B3 RID: 10163 RVA: 0x00110658 File Offset: 0x0010E858
	public static bool DebugBloodMoon { get; private set; }

	// Token: 0x170009C0 RID: 2496
	// (get) Token: 0x060027B4 RID: 10164 RVA: 0x00110660 File Offset: 0x0010E860
	// (set) Token: 0x060027B5 RID: 10165 RVA: 0x00110670 File Offset: 0x0010E870
	public static bool DebugWitchCoven { get; private set; }

	// Token: 0x170009C1 RID: 2497
	// (get) Token: 0x060027B6 RID: 10166 RVA: 0x00110678 File Offset: 0x0010E878
	// (set) Token: 0x060027B7 RID: 10167 RVA: 0x00110688 File Offset: 0x0010E888
	public static bool DebugZeroHealth { get; private set; }

	// Token: 0x170009C2 RID: 2498
	// (get) Token: 0x060027B8 RID: 10168 RVA: 0x00110690 File Offset: 0x0010E890
	// (set) Token: 0x060027B9 RID: 10169 RVA: 0x001106A0 File Offset: 0x0010E8A0
	public static bool DebugLearnRecipes { get; private set; }

	// Token: 0x170009C3 RID: 2499
	// (get) Token: 0x060027BA RID: 10170 RVA: 0x001106A8 File Offset: 0x0010E8A8
	// (set) Token: 0x060027BB RID: 10171 RVA: 0x001106B8 File Offset: 0x0010E8B8
	public static bool DebugSnowAmount { get; private set; }

	// Token: 0x170009C4 RID: 2500
	// (get) Token: 0x060027BC RID: 10172 RVA: 0x001106C0 File Offset: 0x0010E8C0
	// (set) Token: 0x060027BD RID: 10173 RVA: 0x001106D0 File Offset: 0x0010E8D0
	public static bool DebugCopySchedule { get; private set; }

	// Token: 0x170009C5 RID: 2501
	// (get) Token: 0x060027BE RID: 10174 RVA: 0x001106D8 File Offset: 0x0010E8D8
	// (set) Token: 0x060027BF RID: 10175 RVA: 0x001106E8 File Offset: 0x0010E8E8
	public static bool DebugRecalculateSchedule { get; private set; }

	// Token: 0x170009C6 RID: 2502
	// (get) Token: 0x060027C0 RID: 10176 RVA: 0x001106F0 File Offset: 0x0010E8F0
	// (set) Token: 0x060027C1 RID: 10177 RVA: 0x00110700 File Offset: 0x0010E900
	public static bool DebugShowHeads { get; private set; }

	// Token: 0x170009C7 RID: 2503
	// (get) Token: 0x060027C2 RID: 10178 RVA: 0x00110708 File Offset: 0x0010E908
	// (set) Token: 0x060027C3 RID: 10179 RVA: 0x00110718 File Offset: 0x0010E918
	public static bool DebugChangeWeatherTags { get; private set; }

	// Token: 0x170009C8 RID: 2504
	// (get) Token: 0x060027C4 RID: 10180 RVA: 0x00110720 File Offset: 0x0010E920
	// (set) Token: 0x060027C5 RID: 10181 RVA: 0x00110730 File Offset: 0x0010E930
	public static bool DebugHidePlayer { get; private set; }

	// Token: 0x170009C9 RID: 2505
	// (get) Token: 0x060027C6 RID: 10182 RVA: 0x00110738 File Offset: 0x0010E938
	// (set) Token: 0x060027C7 RID: 10183 RVA: 0x00110748 File Offset: 0x0010E948
	public static bool InventoryAlt { get; private set; }

	// Token: 0x170009CA RID: 2506
	// (get) Token: 0x060027C8 RID: 10184 RVA: 0x00110750 File Offset: 0x0010E950
	// (set) Token: 0x060027C9 RID: 10185 RVA: 0x00110760 File Offset: 0x0010E960
	public static bool CycleInventoryDown { get; private set; }

	// Token: 0x170009CB RID: 2507
	// (get) Token: 0x060027CA RID: 10186 RVA: 0x00110768 File Offset: 0x0010E968
	// (set) Token: 0x060027CB RID: 10187 RVA: 0x00110778 File Offset: 0x0010E978
	public static bool CycleInventoryUp { get; private set; }

	// Token: 0x170009CC RID: 2508
	// (get) Token: 0x060027CC RID: 10188 RVA: 0x00110780 File Offset: 0x0010E980
	// (set) Token: 0x060027CD RID: 10189 RVA: 0x00110794 File Offset: 0x0010E994
	public static bool IsRebinding
	{
		get
		{
			return _wasRebinding;
		}

		// Setting false only clears _isRebinding. _wasRebinding is cleared later in LateUpdate,
		// which also restarts the post-rebind cooldown.
		set
		{
			_isRebinding = value;
			if (value)
			{
				_wasRebinding = true;
			}
		}
	}

	// Token: 0x170009CD RID: 2509
	// (get) Token: 0x060027CE RID: 10190 RVA: 0x001107B0 File Offset: 0x0010E9B0
	public static bool Shift
	{
		get
		{
			// The value is false when no instance exists yet. Otherwise the value of the "Shift"
			// action is read directly each call, so this reflects the current hold state rather
			// than a one-frame flag.
			return Instance &&
			       Instance.PlayerInput.actions["Shift"].ReadValue<float>() > 0;
		}
	}

	// Token: 0x170009CE RID: 2510
	// (get) Token: 0x060027CF RID: 10191 RVA: 0x001107F0 File Offset: 0x0010E9F0
	public static bool Control
	{
		get
		{
			return Instance &&
			       Instance.PlayerInput.actions["Control"].ReadValue<float>() > 0;
		}
	}

	// Token: 0x170009CF RID: 2511
	// (get) Token: 0x060027D0 RID: 10192 RVA: 0x00110830 File Offset: 0x0010EA30
	public static bool Alt
	{
		get
		{
			return Instance &&
			       Instance.PlayerInput.actions["Alt"].ReadValue<float>() > 0;
		}
	}

	// Token: 0x170009D0 RID: 2512
	// (get) Token: 0x060027D1 RID: 10193 RVA: 0x00110870 File Offset: 0x0010EA70
	public static bool InventoryModifier
	{
		get
		{
			// This is a live hold query like Shift. Any actuation above zero counts as held.
			return Instance &&
			       Instance.PlayerInput.actions["InventoryModifier"].ReadValue<float>() > 0;
		}
	}

	// Token: 0x060027D2 RID: 10194 RVA: 0x001108B0 File Offset: 0x0010EAB0
	private void Start()
	{
		// The static Instance is assigned here, not in Awake. Scripts that touch the static
		// modifier properties or SaveKeyBindings before this Start runs see no instance.
		Instance = this;
		PlayerInput.ActivateInput();

		// Menu and interact actions use started, so they fire on first actuation. Most others use
		// performed, which depends on the action's interactions.
		PlayerInput.actions["OpenMainMenu"].started += OpenMainMenu;

		PlayerInput.actions["CloseMenu"].started += CloseMenu;

		PlayerInput.actions["CloseMenuConstant"].started += CloseMenuConstant;

		PlayerInput.actions["SkipCutscene"].started += SkipCutscene;
		// SkipCutsceneDown is a held state. It is set on start, cleared on cancel, and
		// deliberately left out of the per-frame reset in LateUpdate.
		PlayerInput.actions["SkipCutscene"].canceled += SkipCutsceneCanceled;

		PlayerInput.actions["Interact"].started += OnInteractPressed;

		PlayerInput.actions["ItemInteract"].performed += OnItemInteractPressed;

		// Trigger actions subscribe to canceled as well as performed, so the handler sees the
		// value drop below 0.5 and can clear the held flag.
		PlayerInput.actions["CycleLeftConstant"].performed += OnCycleLeftConstant;
		PlayerInput.actions["CycleLeftConstant"].canceled += OnCycleLeftConstant;

		PlayerInput.actions["CycleRightConstant"].performed += OnCycleRightConstant;
		PlayerInput.actions["CycleRightConstant"].canceled += OnCycleRightConstant;

		PlayerInput.actions["CycleLeft"].performed += OnCycleLeft;
		PlayerInput.actions["CycleLeft"].canceled += OnCycleLeft;

		PlayerInput.actions["CycleRight"].performed += OnCycleRight;
		PlayerInput.actions["CycleRight"].canceled += OnCycleRight;

		PlayerInput.actions["Quests"].performed += OnQuestPressed;

		PlayerInput.actions["OpenTabbedMenu"].performed += OnOpenTabbedMenuPressed;
		// Stick actions subscribe to canceled so that release writes a zero vector. Without it the
		// last deflection would stay stored in LeftStick or RightStick.
		PlayerInput.actions["ScrollStick"].performed += OnMovement;
		PlayerInput.actions["ScrollStick"].canceled += OnMovement;

		PlayerInput.actions["MovementStick"].performed += OnMovementLeft;
		PlayerInput.actions["MovementStick"].canceled += OnMovementLeft;

		PlayerInput.actions["OpenEmoteWheel"].performed += OpenEmoteWheel;

		PlayerInput.actions["OpenMap"].performed += OpenMap;

		PlayerInput.actions["Inventory"].performed += OpenInventory;

		PlayerInput.actions["Family"].performed += OpenFamily;

		PlayerInput.actions["Rotate"].performed += Rotate;

		PlayerInput.actions["ScrollConditions"].performed += ScrollConditions;

		PlayerInput.actions["DeveloperMode"].performed += OnDeveloperMode;

		PlayerInput.actions["DebugSlower"].performed += OnDebugSlower;

		PlayerInput.actions["DebugFaster"].performed += OnDebugFaster;

		PlayerInput.actions["DebugBuildingMenu"].performed += OnDebugBuildingMenu;

		PlayerInput.actions["DebugRandomMarry"].performed += OnDebugRandomMarry;

		PlayerInput.actions["DebugRandomLeave"].performed += OnDebugRandomLeave;

		PlayerInput.actions["DebugPillars"].performed += OnDebugPillars;

		PlayerInput.actions["DebugRandomRelationships"].performed += OnDebugRandomRelationships;

		PlayerInput.actions["DebugIgnoreShopHours"].performed += OnDebugIgnoreShopHours;

		PlayerInput.actions["F1"].performed += OnF1;

		PlayerInput.actions["F2"].performed += OnF2;

		PlayerInput.actions["F3"].performed += OnF3;

		PlayerInput.actions["F4"].performed += OnF4;

		PlayerInput.actions["F5"].performed += OnF5;

		PlayerInput.actions["F6"].performed += OnF6;

		PlayerInput.actions["F7"].performed += OnF7;

		PlayerInput.actions["F8"].performed += OnF8;

		PlayerInput.actions["F9"].performed += OnF9;

		PlayerInput.actions["F10"].performed += OnF10;

		PlayerInput.actions["F11"].performed += OnF11;

		PlayerInput.actions["F12"].performed += OnF12;

		PlayerInput.actions["DebugVillagerInfo"].performed += OnDebugVillagerInfo;

		PlayerInput.actions["VillagerTab"].performed += OnVillagerTab;

		PlayerInput.actions["TutorialTab"].performed += OnTutorialTab;

		PlayerInput.actions["Enter"].performed += OnEnter;

		PlayerInput.actions["Tab"].performed += OnTab;

		PlayerInput.actions["Alpha1"].performed += OnAlpha1;

		PlayerInput.actions["Alpha2"].performed += OnAlpha2;

		PlayerInput.actions["Alpha3"].performed += OnAlpha3;

		PlayerInput.actions["Alpha4"].performed += OnAlpha4;

		PlayerInput.actions["Alpha5"].performed += OnAlpha5;

		PlayerInput.actions["Alpha6"].performed += OnAlpha6;

		PlayerInput.actions["Alpha7"].performed += OnAlpha7;

		PlayerInput.actions["Alpha8"].performed += OnAlpha8;

		PlayerInput.actions["Alpha9"].performed += OnAlpha9;

		PlayerInput.actions["Alpha0"].performed += OnAlpha0;

		PlayerInput.actions["DebugChangeWeather"].performed += OnDebugChangeWeather;

		PlayerInput.actions["DebugCollectAll"].performed += OnDebugCollectAll;

		PlayerInput.actions["DebugAllBirds"].performed += OnDebugAllBirds;

		PlayerInput.actions["DebugAllDialogs"].performed += OnDebugAllDialogs;

		PlayerInput.actions["DebugDialogUsage"].performed += OnDebugDialogUsage;

		PlayerInput.actions["DebugGainSkills"].performed += OnDebugGainSkills;

		PlayerInput.actions["DebugClearJunk"].performed += OnDebugClearJunk;

		PlayerInput.actions["DebugSetFishing"].performed += OnDebugSetFishing;

		PlayerInput.actions["DebugBloodMoon"].performed += OnDebugBloodMoon;

		PlayerInput.actions["DebugWitchCoven"].performed += OnDebugWitchCoven;

		PlayerInput.actions["DebugZeroHealth"].performed += OnDebugZeroHealth;

		PlayerInput.actions["DebugLearnRecipes"].performed += OnDebugLearnRecipes;

		PlayerInput.actions["DebugSnowAmount"].performed += OnDebugSnowAmount;

		PlayerInput.actions["DebugCopySchedule"].performed += OnDebugCopySchedule;

		PlayerInput.actions["DebugRecalculateSchedule"].performed += OnDebugRecalculateSchedule;

		PlayerInput.actions["DebugShowHeads"].performed += OnDebugShowHeads;

		PlayerInput.actions["DebugChangeWeatherTags"].performed += OnDebugChangeWeatherTags;

		PlayerInput.actions["DebugHidePlayer"].performed += OnDebugHidePlayer;

		PlayerInput.actions["MouseClick"].performed += OnMouseClick;

		PlayerInput.actions["InventoryAlt"].performed += OnInventoryAlt;

		PlayerInput.actions["CycleInventoryDown"].performed += OnCycleInventoryDown;

		PlayerInput.actions["CycleInventoryUp"].performed += OnCycleInventoryUp;

		// Any button on any device raises AnyInput for one frame, independent of the action map.
		InputSystem.onAnyButtonPress.Call(ctrl => { LogAnyInput(); });

		// Saved bindings are loaded after all handlers are attached. Handlers follow action names
		// rather than bindings, so overrides apply to them directly.
		FarmSceneManager.LoadKeyBindings(PlayerInput);
	}

	// Token: 0x060027D3 RID: 10195 RVA: 0x00111090 File Offset: 0x0010F290
	public void OpenMainMenu(InputAction.CallbackContext context)
	{
		MainMenuPressed = true;
	}

	// Token: 0x060027D4 RID: 10196 RVA: 0x0011109C File Offset: 0x0010F29C
	public void OpenEmoteWheel(InputAction.CallbackContext context)
	{
		EmoteWheelPressed = true;
	}

	// Token: 0x060027D5 RID: 10197 RVA: 0x001110A8 File Offset: 0x0010F2A8
	public void OpenMap(InputAction.CallbackContext context)
	{
		MapPressed = true;
	}

	// Token: 0x060027D6 RID: 10198 RVA: 0x001110B4 File Offset: 0x0010F2B4
	public void OpenInventory(InputAction.CallbackContext context)
	{
		InventoryPressed = true;
	}

	// Token: 0x060027D7 RID: 10199 RVA: 0x001110C0 File Offset: 0x0010F2C0
	public void OpenFamily(InputAction.CallbackContext context)
	{
		FamilyPressed = true;
	}

	// Token: 0x060027D8 RID: 10200 RVA: 0x001110CC File Offset: 0x0010F2CC
	public void Rotate(InputAction.CallbackContext context)
	{
		RotatePressed = true;
	}

	// Token: 0x060027D9 RID: 10201 RVA: 0x001110D8 File Offset: 0x0010F2D8
	public void ScrollConditions(InputAction.CallbackContext context)
	{
		ScrollConditionsPressed = true;
	}

	// Token: 0x060027DA RID: 10202 RVA: 0x001110E4 File Offset: 0x0010F2E4
	public void OnDeveloperMode(InputAction.CallbackContext context)
	{
		DeveloperMode = true;
	}

	// Token: 0x060027DB RID: 10203 RVA: 0x001110F0 File Offset: 0x0010F2F0
	public void OnDebugSlower(InputAction.CallbackContext context)
	{
		DebugSlower = true;
	}

	// Token: 0x060027DC RID: 10204 RVA: 0x001110FC File Offset: 0x0010F2FC
	public void OnDebugFaster(InputAction.CallbackContext context)
	{
		DebugFaster = true;
	}

	// Token: 0x060027DD RID: 10205 RVA: 0x00111108 File Offset: 0x0010F308
	public void OnDebugBuildingMenu(InputAction.CallbackContext context)
	{
		DebugBuildingMenu = true;
	}

	// Token: 0x060027DE RID: 10206 RVA: 0x00111114 File Offset: 0x0010F314
	public void OnDebugRandomMarry(InputAction.CallbackContext context)
	{
		DebugRandomMarry = true;
	}

	// Token: 0x060027DF RID: 10207 RVA: 0x00111120 File Offset: 0x0010F320
	public void OnDebugRandomLeave(InputAction.CallbackContext context)
	{
		DebugRandomLeave = true;
	}

	// Token: 0x060027E0 RID: 10208 RVA: 0x0011112C File Offset: 0x0010F32C
	public void OnDebugPillars(InputAction.CallbackContext context)
	{
		DebugPillars = true;
	}

	// Token: 0x060027E1 RID: 10209 RVA: 0x00111138 File Offset: 0x0010F338
	public void OnDebugRandomRelationships(InputAction.CallbackContext context)
	{
		DebugRandomRelationships = true;
	}

	// Token: 0x060027E2 RID: 10210 RVA: 0x00111144 File Offset: 0x0010F344
	public void OnDebugIgnoreShopHours(InputAction.CallbackContext context)
	{
		DebugIgnoreShopHours = true;
	}

	// Token: 0x060027E3 RID: 10211 RVA: 0x00111150 File Offset: 0x0010F350
	public void OnF1(InputAction.CallbackContext context)
	{
		F1 = true;
	}

	// Token: 0x060027E4 RID: 10212 RVA: 0x0011115C File Offset: 0x0010F35C
	public void OnF2(InputAction.CallbackContext context)
	{
		F2 = true;
	}

	// Token: 0x060027E5 RID: 10213 RVA: 0x00111168 File Offset: 0x0010F368
	public void OnF3(InputAction.CallbackContext context)
	{
		F3 = true;
	}

	// Token: 0x060027E6 RID: 10214 RVA: 0x00111174 File Offset: 0x0010F374
	public void OnF4(InputAction.CallbackContext context)
	{
		F4 = true;
	}

	// Token: 0x060027E7 RID: 10215 RVA: 0x00111180 File Offset: 0x0010F380
	public void OnF5(InputAction.CallbackContext context)
	{
		F5 = true;
	}

	// Token: 0x060027E8 RID: 10216 RVA: 0x0011118C File Offset: 0x0010F38C
	public void OnF6(InputAction.CallbackContext context)
	{
		F6 = true;
	}

	// Token: 0x060027E9 RID: 10217 RVA: 0x00111198 File Offset: 0x0010F398
	public void OnF7(InputAction.CallbackContext context)
	{
		F7 = true;
	}

	// Token: 0x060027EA RID: 10218 RVA: 0x001111A4 File Offset: 0x0010F3A4
	public void OnF8(InputAction.CallbackContext context)
	{
		F8 = true;
	}

	// Token: 0x060027EB RID: 10219 RVA: 0x001111B0 File Offset: 0x0010F3B0
	public void OnF9(InputAction.CallbackContext context)
	{
		F9 = true;
	}

	// Token: 0x060027EC RID: 10220 RVA: 0x001111BC File Offset: 0x0010F3BC
	public void OnF10(InputAction.CallbackContext context)
	{
		F10 = true;
	}

	// Token: 0x060027ED RID: 10221 RVA: 0x001111C8 File Offset: 0x0010F3C8
	public void OnF11(InputAction.CallbackContext context)
	{
		F11 = true;
	}

	// Token: 0x060027EE RID: 10222 RVA: 0x001111D4 File Offset: 0x0010F3D4
	public void OnF12(InputAction.CallbackContext context)
	{
		F12 = true;
	}

	// Token: 0x060027EF RID: 10223 RVA: 0x001111E0 File Offset: 0x0010F3E0
	public void OnDebugVillagerInfo(InputAction.CallbackContext context)
	{
		DebugVillagerInfo = true;
	}

	// Token: 0x060027F0 RID: 10224 RVA: 0x001111EC File Offset: 0x0010F3EC
	public void OnVillagerTab(InputAction.CallbackContext context)
	{
		VillagerTab = true;
	}

	// Token: 0x060027F1 RID: 10225 RVA: 0x001111F8 File Offset: 0x0010F3F8
	public void OnTutorialTab(InputAction.CallbackContext context)
	{
		TutorialTab = true;
	}

	// Token: 0x060027F2 RID: 10226 RVA: 0x00111204 File Offset: 0x0010F404
	public void OnEnter(InputAction.CallbackContext context)
	{
		Enter = true;
	}

	// Token: 0x060027F3 RID: 10227 RVA: 0x00111210 File Offset: 0x0010F410
	public void OnTab(InputAction.CallbackContext context)
	{
		Tab = true;
	}

	// Token: 0x060027F4 RID: 10228 RVA: 0x0011121C File Offset: 0x0010F41C
	public void OnAlpha1(InputAction.CallbackContext context)
	{
		Alpha1 = true;
	}

	// Token: 0x060027F5 RID: 10229 RVA: 0x00111228 File Offset: 0x0010F428
	public void OnAlpha2(InputAction.CallbackContext context)
	{
		Alpha2 = true;
	}

	// Token: 0x060027F6 RID: 10230 RVA: 0x00111234 File Offset: 0x0010F434
	public void OnAlpha3(InputAction.CallbackContext context)
	{
		Alpha3 = true;
	}

	// Token: 0x060027F7 RID: 10231 RVA: 0x00111240 File Offset: 0x0010F440
	public void OnAlpha4(InputAction.CallbackContext context)
	{
		Alpha4 = true;
	}

	// Token: 0x060027F8 RID: 10232 RVA: 0x0011124C File Offset: 0x0010F44C
	public void OnAlpha5(InputAction.CallbackContext context)
	{
		Alpha5 = true;
	}

	// Token: 0x060027F9 RID: 10233 RVA: 0x00111258 File Offset: 0x0010F458
	public void OnAlpha6(InputAction.CallbackContext context)
	{
		Alpha6 = true;
	}

	// Token: 0x060027FA RID: 10234 RVA: 0x00111264 File Offset: 0x0010F464
	public void OnAlpha7(InputAction.CallbackContext context)
	{
		Alpha7 = true;
	}

	// Token: 0x060027FB RID: 10235 RVA: 0x00111270 File Offset: 0x0010F470
	public void OnAlpha8(InputAction.CallbackContext context)
	{
		Alpha8 = true;
	}

	// Token: 0x060027FC RID: 10236 RVA: 0x0011127C File Offset: 0x0010F47C
	public void OnAlpha9(InputAction.CallbackContext context)
	{
		Alpha9 = true;
	}

	// Token: 0x060027FD RID: 10237 RVA: 0x00111288 File Offset: 0x0010F488
	public void OnAlpha0(InputAction.CallbackContext context)
	{
		Alpha0 = true;
	}

	// Token: 0x060027FE RID: 10238 RVA: 0x00111294 File Offset: 0x0010F494
	public void OnDebugChangeWeather(InputAction.CallbackContext context)
	{
		DebugChangeWeather = true;
	}

	// Token: 0x060027FF RID: 10239 RVA: 0x001112A0 File Offset: 0x0010F4A0
	public void OnDebugCollectAll(InputAction.CallbackContext context)
	{
		DebugCollectAll = true;
	}

	// Token: 0x06002800 RID: 10240 RVA: 0x001112AC File Offset: 0x0010F4AC
	public void OnDebugAllBirds(InputAction.CallbackContext context)
	{
		DebugAllBirds = true;
	}

	// Token: 0x06002801 RID: 10241 RVA: 0x001112B8 File Offset: 0x0010F4B8
	public void OnDebugAllDialogs(InputAction.CallbackContext context)
	{
		DebugAllDialogs = true;
	}

	// Token: 0x06002802 RID: 10242 RVA: 0x001112C4 File Offset: 0x0010F4C4
	public void OnDebugDialogUsage(InputAction.CallbackContext context)
	{
		DebugDialogUsage = true;
	}

	// Token: 0x06002803 RID: 10243 RVA: 0x001112D0 File Offset: 0x0010F4D0
	public void OnDebugGainSkills(InputAction.CallbackContext context)
	{
		DebugGainSkills = true;
	}

	// Token: 0x06002804 RID: 10244 RVA: 0x001112DC File Offset: 0x0010F4DC
	public void OnDebugClearJunk(InputAction.CallbackContext context)
	{
		DebugClearJunk = true;
	}

	// Token: 0x06002805 RID: 10245 RVA: 0x001112E8 File Offset: 0x0010F4E8
	public void OnDebugSetFishing(InputAction.CallbackContext context)
	{
		DebugSetFishing = true;
	}

	// Token: 0x06002806 RID: 10246 RVA: 0x001112F4 File Offset: 0x0010F4F4
	public void OnDebugBloodMoon(InputAction.CallbackContext context)
	{
		DebugBloodMoon = true;
	}

	// Token: 0x06002807 RID: 10247 RVA: 0x00111300 File Offset: 0x0010F500
	public void OnDebugWitchCoven(InputAction.CallbackContext context)
	{
		DebugWitchCoven = true;
	}

	// Token: 0x06002808 RID: 10248 RVA: 0x0011130C File Offset: 0x0010F50C
	public void OnDebugZeroHealth(InputAction.CallbackContext context)
	{
		DebugZeroHealth = true;
	}

	// Token: 0x06002809 RID: 10249 RVA: 0x00111318 File Offset: 0x0010F518
	public void OnDebugLearnRecipes(InputAction.CallbackContext context)
	{
		DebugLearnRecipes = true;
	}

	// Token: 0x0600280A RID: 10250 RVA: 0x00111324 File Offset: 0x0010F524
	public void OnDebugSnowAmount(InputAction.CallbackContext context)
	{
		DebugSnowAmount = true;
	}

	// Token: 0x0600280B RID: 10251 RVA: 0x00111330 File Offset: 0x0010F530
	public void OnDebugCopySchedule(InputAction.CallbackContext context)
	{
		DebugCopySchedule = true;
	}

	// Token: 0x0600280C RID: 10252 RVA: 0x0011133C File Offset: 0x0010F53C
	public void OnDebugRecalculateSchedule(InputAction.CallbackContext context)
	{
		DebugRecalculateSchedule = true;
	}

	// Token: 0x0600280D RID: 10253 RVA: 0x00111348 File Offset: 0x0010F548
	public void OnDebugShowHeads(InputAction.CallbackContext context)
	{
		DebugShowHeads = true;
	}

	// Token: 0x0600280E RID: 10254 RVA: 0x00111354 File Offset: 0x0010F554
	public void OnDebugChangeWeatherTags(InputAction.CallbackContext context)
	{
		DebugChangeWeatherTags = true;
	}

	// Token: 0x0600280F RID: 10255 RVA: 0x00111360 File Offset: 0x0010F560
	public void OnDebugHidePlayer(InputAction.CallbackContext context)
	{
		DebugHidePlayer = true;
	}

	// Token: 0x06002810 RID: 10256 RVA: 0x0011136C File Offset: 0x0010F56C
	public void OnMouseClick(InputAction.CallbackContext context)
	{
		MouseClick = true;
	}

	// Token: 0x06002811 RID: 10257 RVA: 0x00111378 File Offset: 0x0010F578
	public void OnInventoryAlt(InputAction.CallbackContext context)
	{
		InventoryAlt = true;
	}

	// Token: 0x06002812 RID: 10258 RVA: 0x00111384 File Offset: 0x0010F584
	private void CloseMenu(InputAction.CallbackContext context)
	{
		// CloseMenu only acts while GameData.Instance exists. CloseMenuConstant covers the case
		// where it does not.
		if (GameData.Instance != null)
		{
			// "close overrides" allow the menu to close without requiring a seperate context menu trigger, while avoiding closing the 
			// menu that this cancel button is assigned to, if it is the currently selected game object.
			
			if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != null &&
			    EventSystem.current.currentSelectedGameObject.activeInHierarchy &&
			    EventSystem.current.currentSelectedGameObject.gameObject.GetComponent<ICancelHandler>() != null)
			{
				// If the selected UI object handles cancel itself, the plain close flag is
				// suppressed and CloseOverride is raised instead. That lets the selected element's
				// own cancel run without the menu closing twice.
				CloseMenuPressed = false;
				CloseOverride = true;
			}
			else
			{
				CloseMenuPressed = true;
			}
		}
	}

	private void CloseMenuConstant(InputAction.CallbackContext context)
	{
		if (GameData.Instance == null)
		{
			// Same selection test as CloseMenu, but no CloseOverride is raised on this path.
			if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != null &&
			    EventSystem.current.currentSelectedGameObject.activeInHierarchy &&
			    EventSystem.current.currentSelectedGameObject.gameObject.GetComponent<ICancelHandler>() != null)
			{
				CloseMenuPressed = false;
			}
			else
			{
				CloseMenuPressed = true;
			}
		}
	}

	// Token: 0x06002813 RID: 10259 RVA: 0x0011142C File Offset: 0x0010F62C
	private void SkipCutscene(InputAction.CallbackContext context)
	{
		SkipCutsceneDown = true;
	}

	private void SkipCutsceneCanceled(InputAction.CallbackContext context)
	{
		SkipCutsceneDown = false;
	}

	// Token: 0x06002814 RID: 10260 RVA: 0x00111438 File Offset: 0x0010F638
	private void OnInteractPressed(InputAction.CallbackContext context)
	{
		InteractPressed = true;
	}

	// Token: 0x06002815 RID: 10261 RVA: 0x00111444 File Offset: 0x0010F644
	public void ClearInteract()
	{
		// Lets a consumer drop the interact press within the same frame, so later readers in that
		// frame no longer see it.
		InteractPressed = false;
	}

	// Token: 0x06002816 RID: 10262 RVA: 0x00111450 File Offset: 0x0010F650
	private void OnItemInteractPressed(InputAction.CallbackContext context)
	{
		ItemInteractPressed = true;
	}

	// Token: 0x06002817 RID: 10263 RVA: 0x0011145C File Offset: 0x0010F65C
	private void OnCycleLeftConstant(InputAction.CallbackContext value)
	{
		// This handler only acts when GameData.Instance is absent. OnCycleLeft and OnCycleRight
		// cover the case where it exists, so exactly one pair responds at any time.
		if (GameData.Instance != null)
		{
			return;
		}

		// Ignore triggers while rebinding and for one second after it, so the press used to pick a
		// binding does not leak into gameplay.
		if (_afterRebind < _waitAfterRebind || IsRebinding)
		{
			return;
		}

		// Triggers are analog. Anything below half travel counts as released, which clears the
		// held state and stops auto-repeat in Update.
		if (value.ReadValue<float>() < 0.5f)
		{
			_rightTriggerDown = false;
			return;
		}

		// Fire once on the press edge only. Repeated performed callbacks while the trigger stays
		// past 0.5 do nothing until it drops below 0.5 again.
		if (!_rightTriggerDown)
		{
			CycleRightPressed = true;
			_rightTriggerDown = true;
			// Restart the repeat timer and drop the other trigger's held state. Only one direction
			// can auto-repeat at a time, and a new press always waits the full first delay again.
			_lastTrigger = 0f;
			_leftTriggerDown = false;
			_pastSecondTrigger = false;
		}
	}

	// Token: 0x06002818 RID: 10264 RVA: 0x001114CC File Offset: 0x0010F6CC
	private void OnCycleRightConstant(InputAction.CallbackContext value)
	{
		if (GameData.Instance != null)
		{
			return;
		}

		if (_afterRebind < _waitAfterRebind || IsRebinding)
		{
			return;
		}

		if (value.ReadValue<float>() < 0.5f)
		{
			_leftTriggerDown = false;
			return;
		}

		if (!_leftTriggerDown)
		{
			CycleLeftPressed = true;
			_leftTriggerDown = true;
			_lastTrigger = 0f;
			_rightTriggerDown = false;
			_pastSecondTrigger = false;
		}
	}

	// Token: 0x06002819 RID: 10265 RVA: 0x0011153C File Offset: 0x0010F73C
	private void OnCycleLeft(InputAction.CallbackContext value)
	{
		// This pair only acts when GameData.Instance exists, the opposite of the "Constant"
		// handlers.
		if (GameData.Instance == null)
		{
			return;
		}

		if (_afterRebind < _waitAfterRebind || IsRebinding)
		{
			return;
		}

		if (value.ReadValue<float>() < 0.5f)
		{
			_rightTriggerDown = false;
			return;
		}

		if (!_rightTriggerDown)
		{
			CycleRightPressed = true;
			_rightTriggerDown = true;
			_lastTrigger = 0f;
			_leftTriggerDown = false;
			_pastSecondTrigger = false;
		}
	}

	// Token: 0x0600281A RID: 10266 RVA: 0x001115AC File Offset: 0x0010F7AC
	private void OnCycleRight(InputAction.CallbackContext value)
	{
		if (GameData.Instance == null)
		{
			return;
		}

		if (_afterRebind < _waitAfterRebind || IsRebinding)
		{
			return;
		}

		if (value.ReadValue<float>() < 0.5f)
		{
			_leftTriggerDown = false;
			return;
		}

		if (!_leftTriggerDown)
		{
			CycleLeftPressed = true;
			_leftTriggerDown = true;
			_lastTrigger = 0f;
			_rightTriggerDown = false;
			_pastSecondTrigger = false;
		}
	}

	// Token: 0x0600281B RID: 10267 RVA: 0x0011161C File Offset: 0x0010F81C
	private void OnQuestPressed(InputAction.CallbackContext context)
	{
		QuestPressed = true;
	}

	// Token: 0x0600281C RID: 10268 RVA: 0x00111628 File Offset: 0x0010F828
	private void OnOpenTabbedMenuPressed(InputAction.CallbackContext context)
	{
		OpenTabbedMenuPressed = true;
	}

	// Token: 0x0600281D RID: 10269 RVA: 0x00111634 File Offset: 0x0010F834
	private void OnCycleInventoryDown(InputAction.CallbackContext context)
	{
		CycleInventoryDown = true;
	}

	// Token: 0x0600281E RID: 10270 RVA: 0x00111640 File Offset: 0x0010F840
	private void OnCycleInventoryUp(InputAction.CallbackContext context)
	{
		CycleInventoryUp = true;
	}

	// Token: 0x0600281F RID: 10271 RVA: 0x0011164C File Offset: 0x0010F84C
	public void OnMovementLeft(InputAction.CallbackContext value)
	{
		// Stores the raw vector as delivered. No deadzone or clamping is applied here, and it
		// persists until the next performed or canceled callback.
		LeftStick = value.ReadValue<Vector2>();
	}

	// Token: 0x06002820 RID: 10272 RVA: 0x00111660 File Offset: 0x0010F860
	public void OnMovement(InputAction.CallbackContext value)
	{
		// Bound to the "ScrollStick" action despite the method name. It writes RightStick.
		RightStick = value.ReadValue<Vector2>();
	}

	// Token: 0x06002821 RID: 10273 RVA: 0x00111674 File Offset: 0x0010F874
	public void LogAnyInput()
	{
		AnyInput = true;
	}

	// Token: 0x06002822 RID: 10274 RVA: 0x00111680 File Offset: 0x0010F880
	private void Update()
	{
		_afterRebind += Time.unscaledDeltaTime;
		// Auto-repeat for a held trigger. The first pulse comes from the callback, the second
		// after _waitAfterFirstTriggerClick (0.5 s), then one every _betweenTriggerClick (0.1 s).
		// For example, holding for 1 s gives pulses near 0, 0.5, 0.6, 0.7, 0.8, 0.9 and 1.0 s.
		if (_leftTriggerDown || _rightTriggerDown)
		{
			// Unscaled time keeps repeat speed and the rebind cooldown unchanged when
			// Time.timeScale is 0 or altered, for example while paused.
			_lastTrigger += Time.unscaledDeltaTime;
			if (_pastSecondTrigger)
			{
				if (_lastTrigger > _betweenTriggerClick)
				{
					// Resetting to zero rather than subtracting the interval means a long frame
					// yields at most one pulse, and the spacing drifts by the frame overshoot.
					_lastTrigger = 0f;
					// Left wins if both flags are set, though the press handlers clear the
					// opposite flag, so both are not normally set.
					if (_leftTriggerDown)
					{
						CycleLeftPressed = true;
					}
					else
					{
						CycleRightPressed = true;
					}
				}
			}
			else if (_lastTrigger > _waitAfterFirstTriggerClick)
			{
				_lastTrigger = 0f;
				_pastSecondTrigger = true;
				if (_leftTriggerDown)
				{
					CycleLeftPressed = true;
				}
				else
				{
					CycleRightPressed = true;
				}
			}
		}

		// Reapply the scroll step whenever the active UI input module changes, for example after a
		// scene swaps the EventSystem. A newly created module would otherwise keep its own
		// default.
		if (EventSystem.current != null && EventSystem.current.currentInputModule != _prevInputModule)
		{
			// The cast assumes the current module is an InputSystemUIInputModule.
			_prevInputModule = (InputSystemUIInputModule) EventSystem.current.currentInputModule;
			_prevInputModule.scrollDeltaPerTick = 0.05f;
		}
	}

	// Token: 0x06002824 RID: 10276 RVA: 0x0011068C File Offset: 0x0010E88C
	public GameInputManager()
	{
		// Token: 0x04003697 RID: 13975
		KeyboardStrings = new Dictionary<string, string>
		{
			{
				"SkipCutscene",
				"<sprite name=\"F\">"
			},
			{
				"MoveStick",
				"<sprite name=\"W\"><sprite name=\"A\"><sprite name=\"S\"><sprite name=\"D\">"
			},
			{
				"ItemInteract",
				"<sprite name=\"Space\">"
			},
			{
				"OpenMap",
				"<sprite name=\"M\">"
			},
			{
				"Inventory",
				"<sprite name=\"I\">"
			},
			{
				"Quests",
				"<sprite name=\"J\">"
			},
			{
				"Family",
				"<sprite name=\"F\">"
			},
			{
				"Rotate",
				"<sprite name=\"R\">"
			},
			{
				"MoveUp",
				"<sprite name=\"W\">"
			},
			{
				"MoveLeft",
				"<sprite name=\"A\">"
			},
			{
				"MoveRight",
				"<sprite name=\"D\">"
			}
		};
		// Token: 0x04003698 RID: 13976
		KeyboardChineseStrings = new Dictionary<string, string>
		{
			{
				"SkipCutscene",
				"<sprite=\"Keyboard_Chinese\" name=\"F\">"
			},
			{
				"MoveStick",
				"<sprite=\"Keyboard_Chinese\" name=\"W\"><sprite=\"Keyboard_Chinese\" name=\"A\"><sprite=\"Keyboard_Chinese\" name=\"S\"><sprite=\"Keyboard_Chinese\" name=\"D\">"
			},
			{
				"ItemInteract",
				"<sprite=\"Keyboard_Chinese\" name=\"Space\">"
			},
			{
				"OpenMap",
				"<sprite=\"Keyboard_Chinese\" name=\"M\">"
			},
			{
				"Inventory",
				"<sprite=\"Keyboard_Chinese\" name=\"I\">"
			},
			{
				"Quests",
				"<sprite=\"Keyboard_Chinese\" name=\"J\">"
			},
			{
				"Family",
				"<sprite=\"Keyboard_Chinese\" name=\"F\">"
			},
			{
				"Rotate",
				"<sprite=\"Keyboard_Chinese\" name=\"R\">"
			},
			{
				"MoveUp",
				"<sprite=\"Keyboard_Chinese\" name=\"W\">"
			},
			{
				"MoveLeft",
				"<sprite=\"Keyboard_Chinese\" name=\"A\">"
			},
			{
				"MoveRight",
				"<sprite=\"Keyboard_Chinese\" name=\"D\">"
			}
		};
		// Token: 0x04003699 RID: 13977
		GamepadStrings = new Dictionary<string, string>
		{
			{
				"MoveStick",
				"<sprite=\"Xbox\" name=\"LS\">"
			},
			{
				"SkipCutscene",
				"<sprite=\"Xbox\" name=\"Y\">"
			},
			{
				"ItemInteract",
				"<sprite=\"Xbox\" name=\"X\">"
			},
			{
				"Interact",
				"<sprite=\"Xbox\" name=\"A\">"
			},
			{
				"CycleLeft",
				"<sprite=\"Xbox\" name=\"LT\">"
			},
			{
				"CycleRight",
				"<sprite=\"Xbox\" name=\"RT\">"
			},
			{
				"OpenMap",
				"<sprite=\"Xbox\" name=\"Select\">"
			},
			{
				"Inventory",
				"<sprite=\"Xbox\" name=\"B\">"
			},
			{
				"Quests",
				"<sprite=\"Xbox\" name=\"Y\">"
			},
			{
				"Family",
				"<sprite=\"Xbox\" name=\"LB\">"
			},
			{
				"Rotate",
				"<sprite=\"Xbox\" name=\"RB\">"
			},
			{
				"MoveUp",
				"<sprite=\"Xbox\" name=\"LS\">"
			},
			{
				"MoveLeft",
				"<sprite=\"Xbox\" name=\"LS\">"
			},
			{
				"MoveRight",
				"<sprite=\"Xbox\" name=\"LS\">"
			},
			{
				"ScrollConditions",
				"<sprite=\"Xbox\" name=\"DL\">"
			}
		};
		// Token: 0x0400369A RID: 13978
		SteamDeckStrings = new Dictionary<string, string>
		{
			{
				"MoveStick",
				"<sprite=\"SteamDeck\" name=\"LS\">"
			},
			{
				"SkipCutscene",
				"<sprite=\"SteamDeck\" name=\"Y\">"
			},
			{
				"ItemInteract",
				"<sprite=\"SteamDeck\" name=\"X\">"
			},
			{
				"Interact",
				"<sprite=\"SteamDeck\" name=\"A\">"
			},
			{
				"CycleLeft",
				"<sprite=\"SteamDeck\" name=\"LT\">"
			},
			{
				"CycleRight",
				"<sprite=\"SteamDeck\" name=\"RT\">"
			},
			{
				"OpenMap",
				"<sprite=\"SteamDeck\" name=\"Select\">"
			},
			{
				"Inventory",
				"<sprite=\"SteamDeck\" name=\"B\">"
			},
			{
				"Quests",
				"<sprite=\"SteamDeck\" name=\"Y\">"
			},
			{
				"Family",
				"<sprite=\"SteamDeck\" name=\"LB\">"
			},
			{
				"Rotate",
				"<sprite=\"SteamDeck\" name=\"RB\">"
			},
			{
				"MoveUp",
				"<sprite=\"SteamDeck\" name=\"LS\">"
			},
			{
				"MoveLeft",
				"<sprite=\"SteamDeck\" name=\"LS\">"
			},
			{
				"MoveRight",
				"<sprite=\"SteamDeck\" name=\"LS\">"
			},
			{
				"ScrollConditions",
				"<sprite=\"SteamDeck\" name=\"DL\">"
			}
		};
		// Token: 0x0400369B RID: 13979
		SwitchStrings = new Dictionary<string, string>
		{
			{
				"MoveStick",
				"<sprite=\"Switch\" name=\"LS\">"
			},
			{
				"SkipCutscene",
				"<sprite=\"Switch\" name=\"X\">"
			},
			{
				"ItemInteract",
				"<sprite=\"Switch\" name=\"Y\">"
			},
			{
				"Interact",
				"<sprite=\"Switch\" name=\"A\">"
			},
			{
				"CycleLeft",
				"<sprite=\"Switch\" name=\"ZL\">"
			},
			{
				"CycleRight",
				"<sprite=\"Switch\" name=\"ZR\">"
			},
			{
				"OpenMap",
				"<sprite=\"Switch\" name=\"Minus\">"
			},
			{
				"Inventory",
				"<sprite=\"Switch\" name=\"B\">"
			},
			{
				"Quests",
				"<sprite=\"Switch\" name=\"X\">"
			},
			{
				"Family",
				"<sprite=\"Switch\" name=\"LB\">"
			},
			{
				"Rotate",
				"<sprite=\"Switch\" name=\"RB\">"
			},
			{
				"MoveUp",
				"<sprite=\"Switch\" name=\"LS\">"
			},
			{
				"MoveLeft",
				"<sprite=\"Switch\" name=\"LS\">"
			},
			{
				"MoveRight",
				"<sprite=\"Switch\" name=\"LS\">"
			},
			{
				"ScrollConditions",
				"<sprite=\"Switch\" name=\"DBL\">"
			}
		};
		// Token: 0x0400369C RID: 13980
		SwitchProStrings = new Dictionary<string, string>
		{
			{
				"MoveStick",
				"<sprite=\"Switch\" name=\"LS\">"
			},
			{
				"SkipCutscene",
				"<sprite=\"Switch\" name=\"X\">"
			},
			{
				"ItemInteract",
				"<sprite=\"Switch\" name=\"Y\">"
			},
			{
				"Interact",
				"<sprite=\"Switch\" name=\"A\">"
			},
			{
				"CycleLeft",
				"<sprite=\"Switch\" name=\"ZL\">"
			},
			{
				"CycleRight",
				"<sprite=\"Switch\" name=\"ZR\">"
			},
			{
				"OpenMap",
				"<sprite=\"Switch\" name=\"Minus\">"
			},
			{
				"Inventory",
				"<sprite=\"Switch\" name=\"B\">"
			},
			{
				"Quests",
				"<sprite=\"Switch\" name=\"X\">"
			},
			{
				"Family",
				"<sprite=\"Switch\" name=\"LB\">"
			},
			{
				"Rotate",
				"<sprite=\"Switch\" name=\"RB\">"
			},
			{
				"MoveUp",
				"<sprite=\"Switch\" name=\"LS\">"
			},
			{
				"MoveLeft",
				"<sprite=\"Switch\" name=\"LS\">"
			},
			{
				"MoveRight",
				"<sprite=\"Switch\" name=\"LS\">"
			},
			{
				"ScrollConditions",
				"<sprite=\"Switch\" name=\"DL\">"
			}
		};
		// Token: 0x0400369D RID: 13981
		PlaystationStrings = new Dictionary<string, string>
		{
			{
				"MoveStick",
				"<sprite=\"Playstation\" name=\"LS\">"
			},
			{
				"SkipCutscene",
				"<sprite=\"Playstation\" name=\"Triangle\">"
			},
			{
				"ItemInteract",
				"<sprite=\"Playstation\" name=\"Square\">"
			},
			{
				"Interact",
				"<sprite=\"Playstation\" name=\"X\">"
			},
			{
				"CycleLeft",
				"<sprite=\"Playstation\" name=\"L2\">"
			},
			{
				"CycleRight",
				"<sprite=\"Playstation\" name=\"R2\">"
			},
			{
				"OpenMap",
				"<sprite=\"Playstation\" name=\"Share\">"
			},
			{
				"Inventory",
				"<sprite=\"Playstation\" name=\"O\">"
			},
			{
				"Quests",
				"<sprite=\"Playstation\" name=\"Triangle\">"
			},
			{
				"Family",
				"<sprite=\"Playstation\" name=\"L1\">"
			},
			{
				"Rotate",
				"<sprite=\"Playstation\" name=\"R1\">"
			},
			{
				"MoveUp",
				"<sprite=\"Playstation\" name=\"LS\">"
			},
			{
				"MoveLeft",
				"<sprite=\"Playstation\" name=\"LS\">"
			},
			{
				"MoveRight",
				"<sprite=\"Playstation\" name=\"LS\">"
			},
			{
				"ScrollConditions",
				"<sprite=\"Playstation\" name=\"DL\">"
			}
		};
	}

	// Token: 0x06002825 RID: 10277 RVA: 0x00111B08 File Offset: 0x0010FD08
	public string GetActionString(string action)
	{
		// Steam Deck icons take precedence over the control scheme, so a Deck always shows its own
		// glyphs even when a different pad is connected.
		if (FarmSceneManager.IsSteamDeck())
		{
			if (SteamDeckStrings.ContainsKey(action))
			{
				// Each lookup is guarded by ContainsKey, so an unknown action name never throws.
				return SteamDeckStrings[action];
			}
		}
		else if (PlayerInput.currentControlScheme == "Gamepad")
		{
			// Only the first paired device is inspected, matched by its ToString text. With no
			// devices the empty string falls through to the generic gamepad icons.
			string device =
				PlayerInput.devices.Count > 0 ? PlayerInput.devices[0].ToString() : string.Empty;
			if (device == XboxControllerDeviceName)
			{
				if (GamepadStrings.ContainsKey(action))
				{
					return GamepadStrings[action];
				}
			}
			else if (device == PlaystationControllerDeviceName || device == PlaystationControllerDualSense)
			{
				if (PlaystationStrings.ContainsKey(action))
				{
					return PlaystationStrings[action];
				}
			}
			else if (device == SwitchControllerDeviceName)
			{
				if (SwitchProStrings.ContainsKey(action))
				{
					return SwitchProStrings[action];
				}
			}
			else
			{
				// Any unrecognised gamepad gets the Xbox-style icon set.
				if (GamepadStrings.ContainsKey(action))
				{
					return GamepadStrings[action];
				}
			}
		}
		else if (LocalizationSettings.SelectedLocale.Identifier.Code == "zh")
		{
			if (KeyboardChineseStrings.ContainsKey(action))
			{
				return KeyboardChineseStrings[action];
			}
		}
		else if (KeyboardStrings.ContainsKey(action))
		{
			return KeyboardStrings[action];
		}

		// An empty string is returned when the active set has no entry for the action. Missing
		// keys do not fall back to another set. For example, "Interact" has no keyboard entry and
		// so yields empty on keyboard.
		return string.Empty;
	}

	// Token: 0x06002826 RID: 10278 RVA: 0x00111C14 File Offset: 0x0010FE14
	private void LateUpdate()
	{
		// LateUpdate runs after every Update, so each flag set by a callback is visible to all
		// scripts for exactly one frame and then cleared. A script reading a flag in its own
		// LateUpdate may run after this reset and miss it.
		MainMenuPressed = false;
		CloseMenuPressed = false;
		InteractPressed = false;
		CycleLeftPressed = false;
		CycleRightPressed = false;
		QuestPressed = false;
		OpenTabbedMenuPressed = false;
		ItemInteractPressed = false;
		EmoteWheelPressed = false;
		MapPressed = false;
		InventoryPressed = false;
		FamilyPressed = false;
		AnyInput = false;
		RotatePressed = false;
		CloseOverride = false;
		SwitchedControlScheme = false;
		ScrollConditionsPressed = false;
		DeveloperMode = false;
		DebugSlower = false;
		DebugFaster = false;
		DebugBuildingMenu = false;
		DebugRandomMarry = false;
		DebugRandomLeave = false;
		DebugPillars = false;
		DebugRandomRelationships = false;
		DebugIgnoreShopHours = false;
		MouseClick = false;
		F1 = false;
		F2 = false;
		F3 = false;
		F4 = false;
		F5 = false;
		F6 = false;
		F7 = false;
		F8 = false;
		F9 = false;
		F10 = false;
		F11 = false;
		F12 = false;
		DebugVillagerInfo = false;
		VillagerTab = false;
		TutorialTab = false;
		Enter = false;
		Tab = false;
		Alpha1 = false;
		Alpha2 = false;
		Alpha3 = false;
		Alpha4 = false;
		Alpha5 = false;
		Alpha6 = false;
		Alpha7 = false;
		Alpha8 = false;
		Alpha9 = false;
		Alpha0 = false;
		DebugChangeWeather = false;
		DebugCollectAll = false;
		DebugAllBirds = false;
		DebugAllDialogs = false;
		DebugDialogUsage = false;
		DebugGainSkills = false;
		DebugClearJunk = false;
		DebugSetFishing = false;
		DebugBloodMoon = false;
		DebugWitchCoven = false;
		DebugZeroHealth = false;
		DebugLearnRecipes = false;
		DebugSnowAmount = false;
		DebugCopySchedule = false;
		DebugRecalculateSchedule = false;
		DebugShowHeads = false;
		DebugChangeWeatherTags = false;
		DebugHidePlayer = false;
		InventoryAlt = false;
		CycleInventoryDown = false;
		CycleInventoryUp = false;
		// Compare against the previous frame's GamepadActive before overwriting it.
		// SwitchedControlScheme is then true only in the frame the scheme flips, and it is cleared
		// above on the next frame.
		if (GamepadActive != (PlayerInput.currentControlScheme == "Gamepad"))
		{
			SwitchedControlScheme = true;
		}

		GamepadActive = (PlayerInput.currentControlScheme == "Gamepad");
		// The mouse cursor is hidden whenever the gamepad scheme is active and shown for any other
		// scheme, every frame, so other code setting Cursor.visible is overridden here.
		if (GamepadActive)
		{
			Cursor.visible = false;
		}
		else
		{
			Cursor.visible = true;
		}

		// A rebind has just ended, so _afterRebind restarts from zero. The trigger handlers then
		// ignore input for _waitAfterRebind (1 second). This keeps the trigger press that
		// completed a rebind from also cycling items.
		if (!_isRebinding && _wasRebinding)
		{
			_wasRebinding = false;
			_afterRebind = 0f;
		}
	}

	// Token: 0x06002827 RID: 10279 RVA: 0x00111F1C File Offset: 0x0011111C
	internal static void SaveKeyBindings()
	{
		// Does nothing if no instance has started.
		if (Instance)
		{
			FarmSceneManager.SaveKeyBindings(Instance.PlayerInput);
		}
	}
}
