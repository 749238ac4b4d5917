/*
 * BuildMenu builds the menu scene in code: a game-manager object with the main menu, API and music
 * components, a turning showroom car for each vehicle in the game data prefab, and a UI root whose
 * MenuSheetManager parents every sheet. All sheets are created before any panel is filled, because
 * Panel links each sheet to later ones through NextSheet and PrevSheet. Buttons, toggles, sliders
 * and inputs call sheet methods by name through EventDelegate. Panel, Item, InputToggles,
 * Progress, Unlocked and Board build the recurring widget shapes on top of the partial class's Go,
 * Add, Label, Button, Toggle, Slider, Tween, Scroller, Sheet and Prefab builders.
 */
using System;
using UnityEngine;

// The "menu" scene: the game manager, the sheet manager with every sheet, their widgets and button wiring.
public static partial class Scenes {
	/// <summary>
	/// The server address is the only input, and both API server fields get the same value.
	/// </summary>
	static void BuildMenu(string server) {
		GameObject gm = Go(null, "_GameManager_");
		MainMenuManager main = gm.AddComponent<MainMenuManager>();
		main.GameDataPrefab = GameDataPrefab();
		APIManager api = gm.AddComponent<APIManager>();
		api.Server = server;
		api.DuxServer = server;
		gm.AddComponent<TweenVolume>().duration = 2f;   // fades the music in to the player's volume
		gm.AddComponent<AudioSource>().loop = true;   // the menu music

		// the 3D cars the car sheet shows, one per vehicle
		GameObject menuCars = Go(null, "MenuCars");
		// Passing true also returns inactive children, so a vehicle disabled in the data prefab
		// still gets a showroom car; each car is named after vp.Name and sits under MenuCars,
		// which the car sheet later receives as MenuCarsRoot.
		foreach (VehicleProperties vp in main.GameDataPrefab.GetComponentsInChildren<VehicleProperties>(true)) {
			CarPaintManager cpm = Add<CarPaintManager>(menuCars, vp.Name);
			cpm.ItemLight = Add<Light>(cpm.gameObject, "Light");
			cpm.gameObject.AddComponent<RotateObject>().AxisSpeed = new Vector3(0f, 20f, 0f);   // turning in the showroom
		}

		GameObject ui = Go(null, "UI Root");
		ui.AddComponent<UIPanel>();
		GameObject m = Go(ui, "MenuSheets");
		// The chained assignment stores the one manager both on the main menu and in mgr for the
		// wiring below.
		MenuSheetManager mgr = main.MenuSheets = m.AddComponent<MenuSheetManager>();
		GameObject overlay = Go(ui, "Overlay");
		overlay.AddComponent<UISprite>();
		// Tween leaves the tween disabled, so the overlay only fades from opaque (1) to clear (0)
		// over 0.25 s when a script plays it.
		mgr.Overlay = Tween<TweenAlpha>(overlay, 0.25f);
		mgr.Overlay.from = 1f;
		mgr.Overlay.to = 0f;
		GameObject note = Go(ui, "Notification");
		note.AddComponent<UILabel>();
		Tween<TweenPosition>(note, 0.25f);
		mgr.Notification = note.AddComponent<SSNotification>();

		// Every sheet is created here before any Panel call, since earlier panels point at later
		// sheets, e.g. Welcome's next is Cars.
		CookiesSheet cookies = main.CookiesSheet = Sheet<CookiesSheet>(m, "Cookies");
		WelcomSheet welcome = main.Welcome = Sheet<WelcomSheet>(m, "Welcome");
		CarSelectionSheet cars = Sheet<CarSelectionSheet>(m, "Cars");
		MissionsSheet missions = Sheet<MissionsSheet>(m, "Missions");
		SelectInputSheet input = Sheet<SelectInputSheet>(m, "SelectInput");
		LoadLevelSheet load = Sheet<LoadLevelSheet>(m, "LoadLevel");
		MapSelectionSheet map = Sheet<MapSelectionSheet>(m, "MapSelection");
		OptionsSheet options = Sheet<OptionsSheet>(m, "Options");
		ShopSheet shop = Sheet<ShopSheet>(m, "Shop");
		OfferSheet offer = Sheet<OfferSheet>(m, "Offers");
		PhotosSheet photos = Sheet<PhotosSheet>(m, "Photos");
		LeaderboardsSheet boards = Sheet<LeaderboardsSheet>(m, "Leaderboards");
		ChangeNameSheet changeName = Sheet<ChangeNameSheet>(m, "ChangeName");
		SelectSaveSheet selectSave = Sheet<SelectSaveSheet>(m, "SelectSave");
		CompletedSheet completed = Sheet<CompletedSheet>(m, "Completed");
		RateSheet rate = Sheet<RateSheet>(m, "Rate");
		TeaserSheet teaser = main.Teaser = Sheet<TeaserSheet>(m, "Teaser");
		ExitGameSheet quit = Sheet<ExitGameSheet>(m, "Quit");
		main.Cars = cars;
		main.Missions = missions;
		main.Leaderboards = boards;
		main.Completed = completed;
		main.Quit = quit;

		// Cookies has no previous sheet, so it leads only forward, to Welcome.
		GameObject p = Panel(cookies, "This game stores cookies and a save game on your device.", welcome, null);
		Button(p, "Next", cookies, "OnNextButton");

		p = Panel(welcome, null, cars, null);
		welcome.Version = Label(p, "Version");
		UIInput nameInput = TextField(p, "NameInput");   // the profile name, editable in place
		// EventDelegate finds OnProfileNameChanged by name when it runs, so renaming that method
		// on the sheet must be matched in this string.
		nameInput.onSubmit.Add(new EventDelegate(welcome, "OnProfileNameChanged"));
		// The name label is a child of the input object, so it moves and hides with the field.
		welcome.ProfileName = Label(nameInput.gameObject, "ProfileName");
		welcome.Characters = new Animator[] { Add<Animator>(p, "Driver"), Add<Animator>(p, "Passenger") };
		welcome.Special1 = Go(p, "Special1");
		welcome.Special2 = Go(p, "Special2");
		welcome.Options = options;
		welcome.Leaderboards = boards;
		welcome.Photos = photos;
		welcome.Shop = shop;
		welcome.ChangeProfile = changeName;
		welcome.SelectSave = selectSave;
		welcome.MainMenu = main;
		Button(p, "Cars", welcome, "OnNextButton");
		Button(p, "Options", welcome, "OnOptionsButton");
		Button(p, "Shop", welcome, "OnShopButton");
		Button(p, "Leaderboards", welcome, "OnLeaderboardsButton");
		Button(p, "Photos", welcome, "OnPhotosButton");
		Button(p, "ChangeName", welcome, "OnChangeProfile");
		Button(p, "Facebook", welcome, "OnFacebookButton");

		// Cars leads forward to Missions and back to Welcome.
		p = Panel(cars, "Select your vehicle", missions, welcome);
		cars.NextButton = Button(p, "Next", cars, "OnNextButton");
		Button(p, "Back", cars, "OnPrevButton");
		Button(p, "Shop", cars, "OnShopButton");
		cars.OfferBtn = Button(p, "Offers", cars, "OnOfferButton").gameObject;
		cars.Shop = shop;
		cars.Offer = offer;
		cars.XPValue = Label(p, "XP");
		cars.MenuCarsRoot = menuCars;
		// The four layers pair by index with the four 256×256 render textures (16-bit depth);
		// layer 11 is also Scenes.TrafficLayer.
		cars.Layers = new int[] { 8, 9, 10, 11 };
		cars.RenderTexs = new RenderTexture[] { new RenderTexture(256, 256, 16), new RenderTexture(256, 256, 16), new RenderTexture(256, 256, 16), new RenderTexture(256, 256, 16) };
		cars.CoC = Scroller(p, "CarList");
		// Prefab caches by name, so this builder runs only the first time or after the cached
		// object was destroyed.
		cars.CarItemPrefab = Prefab("Car", c => {
			Item(c);
			CarItem ci = c.AddComponent<CarItem>();
			ci.Tex = Add<UITexture>(c, "CarImage");
			ci.ShopButton = Add<UIButton>(c, "Unlock");   // the sheet wires it to its shop
		});
		cars.PaintContainer = Add<UIWidget>(p, "Paints");
		// The three paint toggles share radio group 2, so turning one on turns the others off.
		for (int i = 1; i <= 3; i++) {
			UIToggle t = Toggle(cars.PaintContainer.gameObject, "Paint" + i, 2, null, null);
			PaintHelper ph = t.gameObject.AddComponent<PaintHelper>();
			t.gameObject.AddComponent<UIButton>();
			t.onChange.Add(new EventDelegate(ph, "OnPaintSelected"));
			ph.Background = Add<UISprite>(t.gameObject, "Background");
			// The locked face is a child button named Paint1Locked…Paint3Locked whose click goes
			// to the helper's OnLockClicked.
			ph.Face = Button(t.gameObject, "Paint" + i + "Locked", ph, "OnLockClicked").gameObject.AddComponent<UISprite>();
		}
		cars.UpgradeContainer = Add<UIWidget>(p, "Upgrades");
		// There is one toggle per entry of _upgrades, named from 1 (Upgrade1, Upgrade2, …).
		for (int i = 1; i <= _upgrades.Length; i++) {
			// Group 0 puts the upgrade toggles in no radio group, so each switches on and off on
			// its own.
			UIToggle t = Toggle(cars.UpgradeContainer.gameObject, "Upgrade" + i, 0, null, null);
			VehicleUpgradeHelper vh = t.gameObject.AddComponent<VehicleUpgradeHelper>();
			t.gameObject.AddComponent<UIButton>();
			t.onChange.Add(new EventDelegate(vh, "OnUpgradeChanged"));
			vh.Face = Add<UISprite>(t.gameObject, "Icon");
			vh.Locked = Button(t.gameObject, "Upgrade" + i + "Locked", vh, "OnLockClicked").gameObject;
		}

		// Missions leads forward to LoadLevel and back to Cars.
		p = Panel(missions, "Select your mission", load, cars);
		missions.NextButton = Button(p, "Next", missions, "OnNextButton");
		Button(p, "Back", missions, "OnPrevButton");
		missions.DayNightBtn = Button(p, "DayNight", missions, "OnDayNightButton");
		missions.DayNightSprite = Add<UISprite>(missions.DayNightBtn.gameObject, "DayNightIcon");
		missions.LevelName = Label(p, "Level");
		// The background objects go in the order bus, taxi, car.
		missions.BackGroundVehicles = new GameObject[] { Go(p, "BusBackground"), Go(p, "TaxiBackground"), Go(p, "CarBackground") };
		missions.InputSheet = input;
		missions.CoC = Scroller(p, "LevelList");
		// Each level item holds four mission toggles in radio group 3; Objects[0] to Objects[3]
		// are Mission1 to Mission4.
		missions.LevelItemPrefab = Prefab("Level", l => {
			Item(l);
			WidgetHelper wh = l.AddComponent<WidgetHelper>();
			wh.Objects = new GameObject[4];
			for (int i = 0; i < wh.Objects.Length; i++) {
				UIToggle t = Toggle(l, "Mission" + (i + 1), 3, null, null);
				t.gameObject.AddComponent<UIButton>();
				MissionHelper mh = t.gameObject.AddComponent<MissionHelper>();
				t.onChange.Add(new EventDelegate(mh, "OnChecked"));
				mh.Background = Add<UISprite>(t.gameObject, "Background");
				mh.NumberLabel = Label(t.gameObject, "Number");
				mh.Locked = Go(t.gameObject, "Locked");
				wh.Objects[i] = t.gameObject;
			}
		});

		// The input sheet's toggles use group 5, and the sheet goes on to LoadLevel or back to
		// Missions.
		p = Panel(input, "Select your controls", load, missions);
		input.PlayerInput = InputToggles(p, input, 5);
		Button(p, "Next", input, "OnNextButton");
		Button(p, "Back", input, "OnPrevButton");

		// The loading sheet gets only a title; with no next or previous sheet it leads nowhere.
		Panel(load, "Loading...", null, null);

		p = Panel(map, "Select your map", null, welcome);
		map.XPValue = Label(p, "XP");
		Button(p, "Next", map, "OnNextButton");
		Button(p, "Back", map, "OnPrevButton");

		p = Panel(options, "Options", null, welcome);
		Button(p, "Back", options, "OnPrevButton");
		options.Music = Slider(p, "Music", options, "OnMusicVolumeChanged");
		options.SoundFx = Slider(p, "SoundFx", options, "OnSoundFXVolumeChanged");
		// The options sheet's input toggles use group 4, not the input sheet's 5, so the two sets
		// do not switch each other off.
		options.PlayerInput = InputToggles(p, options, 4);
		// The array is sized to the largest enum value plus one so it can be indexed by value:
		// values 0, 1, 2 give length 3, and any gap stays null.
		Array qualities = Enum.GetValues(typeof(PTSQuality));
		int maxQuality = 0;
		foreach (PTSQuality q in qualities)
			maxQuality = Math.Max(maxQuality, (int)q);
		options.Quality = new UIToggle[maxQuality + 1];
		// Each quality toggle is named after its enum name minus the first character, sits in
		// group 6, and its Tag carries the value and "<name> quality".
		foreach (PTSQuality q in qualities)
			options.Quality[(int)q] = Toggle(p, q.ToString().Substring(1), 6, options, "OnGameQualityChanged", (int)q, q.ToString().Substring(1) + " quality");
		options.Force512 = Toggle(p, "Force512", 0, options, "OnForce512");
		options.Traffic = Toggle(p, "NoTraffic", 0, options, "OnTrafficChanged");
		// The unlock and reset buttons are children of this one Development object.
		options.Development = Go(p, "Development");
		Button(options.Development, "UnlockAll", options, "OnUnlockAll");
		Button(options.Development, "UnlockCars", options, "OnUnlockCars");
		Button(options.Development, "UnlockLevels", options, "OnUnlockLevels");
		Button(options.Development, "ResetGame", options, "OnResetGame");

		p = Panel(shop, "Shop", null, welcome);
		// The restore button is bound to the shop's OnNextButton handler.
		Button(p, "Restore", shop, "OnNextButton");
		Button(p, "Back", shop, "OnPrevButton");
		shop.ItemName = Label(p, "Price");
		shop.CoC = Scroller(p, "ShopList");
		// Each tuple gives the item's object name (the product id), its buy button's name, and the
		// text and price stored on its Tag for the shop to read.
		foreach (var (id, buy, text, price) in new[] {
				("com.jallerel.pts.cars", "BuyCars", "Unlock all vehicles", 1.99f), ("com.jallerel.pts.levels", "BuyLevels", "Unlock all missions", 1.99f),
				("com.jallerel.pts.upgrades", "BuyUpgrades", "Unlock all upgrades", 1.99f), ("com.jallerel.pts.doublexp", "BuyDoubleXP", "Double XP", 0.99f) }) {
			GameObject item = Go(shop.CoC.gameObject, id);
			Item(item);
			Tag tag = item.AddComponent<Tag>();
			tag.StringValue = text;
			tag.FloatValue = price;
			Button(item, buy, shop, "OnBuyButton");
		}

		// Offers has no next sheet and leads back to Cars.
		p = Panel(offer, "Free XP", null, cars);
		Button(p, "Back", offer, "OnPrevButton");
		// As a VehicleProgress, this counter also gets the unlock icon that Progress adds.
		offer.XP = Progress<VehicleProgress>(p, "Progress");
		offer.XPValue = Label(p, "XP");
		offer.VideoBtn = Button(p, "Video", offer, "OnVideo");
		Label(offer.VideoBtn.gameObject, "VideoText", "Watch Video");
		offer.MoreBtn = Button(p, "MoreOffers", offer, "OnWall");
		offer.MainMenu = main;

		p = Panel(photos, "Photos", null, welcome);
		Button(p, "Back", photos, "OnPrevButton");
		photos.CoC = Scroller(p, "PhotoList");
		// Scroller puts the UIGrid on the same object as the centering component, so the grid is
		// found there.
		photos.Grid = photos.CoC.GetComponent<UIGrid>();
		photos.Wrap = photos.CoC.gameObject.AddComponent<SSWrapContent>();
		for (int i = 1; i <= 3; i++) {
			GameObject item = Go(photos.CoC.gameObject, "Photo" + i);
			item.AddComponent<UITexture>();
			item.AddComponent<Tag>();
			WidgetHelper wh = item.AddComponent<WidgetHelper>();
			GameObject details = Go(item, "Details");
			// Objects[0] is the loading label and Objects[1] the details group; Widgets[0] is the
			// number label inside the details.
			wh.Objects = new GameObject[] { Label(item, "Loading", "Loading...").gameObject, details };
			wh.Widgets = new UIWidget[] { Label(details, "Number") };
			Button(details, "Delete", photos, "OnDeletePhoto");
		}

		p = Panel(boards, "Leaderboards", null, welcome);
		Button(p, "Back", boards, "OnPrevButton");
		LeaderboardManager lm = boards.LeaderboardMgr = Add<LeaderboardManager>(p, "Boards");
		lm.CoC = Scroller(lm.gameObject, "BoardList");
		// The board list's parent is the view object Scroller made, which carries the
		// UIScrollView.
		lm.View = lm.CoC.transform.parent.GetComponent<UIScrollView>();
		// There are three boards (XP, distance, play time), each with the server path it fetches.
		lm.Leaderboards = new Leaderboard[] { Board<Leaderboard>(lm.CoC.gameObject, "XP", "/leaderboard/xp"),
			Board<LeaderboardDistance>(lm.CoC.gameObject, "Distance", "/leaderboard/distance"), Board<LeaderboardGameTime>(lm.CoC.gameObject, "PlayTime", "/leaderboard/playtime") };

		p = Panel(changeName, "Profile", null, welcome);
		changeName.ProfileName = TextField(p, "Name");
		changeName.Password = TextField(p, "Password");
		changeName.SaveBtn = Button(p, "Save", changeName, "OnSaveButton");
		changeName.SelectSave = selectSave;
		Button(p, "Back", changeName, "OnPrevButton");

		// Both choices return to Welcome: Load runs OnNextButton and Keep runs OnPrevButton.
		p = Panel(selectSave, "A server save game was found", welcome, welcome);
		Button(p, "Load", selectSave, "OnNextButton");
		Button(p, "Keep", selectSave, "OnPrevButton");

		// After a mission, Next goes to Missions and Back goes to Welcome.
		p = Panel(completed, "Mission completed", missions, welcome);
		completed.XP = Progress<VehicleProgress>(p, "XPGained");
		completed.UpgradeXP = Progress<UpgradeProgress>(p, "UpgradeXP");
		completed.Passengers = Progress<ProgressScroller>(p, "Passengers");
		completed.Distance = Progress<ProgressScroller>(p, "Distance");
		completed.Accidents = Progress<ProgressScroller>(p, "Accidents");
		completed.Teaser = teaser;
		completed.Rate = rate;
		completed.Missions = missions;
		completed.Cars = cars;
		completed.BonusButton = Button(p, "Bonus", completed, "OnBonusButton").gameObject;
		Button(p, "Next", completed, "OnNextButton");
		Button(p, "Back", completed, "OnPrevButton");

		// The rate and teaser sheets have no next or previous sheet.
		p = Panel(rate, "Rate the game for +200 XP", null, null);
		Button(p, "Rate", rate, "OnNextButton");
		Button(p, "Later", rate, "OnPrevButton");

		p = Panel(teaser, "Coming soon", null, null);
		teaser.Tex = Add<UITexture>(p, "Teaser");
		// The teaser textures pair by index with the XP thresholds 500 and 2000.
		teaser.TeasersTextures = new Texture2D[] { new Texture2D(4, 4), new Texture2D(4, 4) };
		teaser.TexMaxXP = new int[] { 500, 2000 };
		teaser.CloseLabel = Label(p, "Close");
		Button(p, "Next", teaser, "OnNextButton");

		// The quit sheet gets only a title.
		Panel(quit, "Goodbye!", null, null);
	}

	// The sheet's panel (its Objs) with a title label, and where its Next/Back buttons lead.
	static GameObject Panel(MenuSheet sheet, string title, MenuSheet next, MenuSheet prev) {
		// Objs[0] is the panel Sheet made; a null title adds no Title label, as for Welcome.
		GameObject p = sheet.Objs[0];
		if (title != null)
			Label(p, "Title", title);
		sheet.NextSheet = next;
		sheet.PrevSheet = prev;
		return p;
	}

	// A list item: clicking it centers it in its list.
	static void Item(GameObject item) {
		// The button makes the item clickable, and UICenterOnClick moves it to the middle of its
		// list.
		item.AddComponent<UIWidget>();
		item.AddComponent<UIButton>();
		item.AddComponent<UICenterOnClick>();
	}

	// One radio toggle per InputMode, in the enum's order; each tells its value through a Tag.
	static UIToggle[] InputToggles(GameObject parent, MonoBehaviour sheet, int group) {
		// Toggles are stored at index (int)mode in an array as long as the enum, so the values
		// must run from 0 without gaps.
		Array modes = Enum.GetValues(typeof(InputMode));
		UIToggle[] toggles = new UIToggle[modes.Length];
		foreach (InputMode mode in modes) {
			// TrimStart removes every leading 'e', so a name like eTouch becomes Touch.
			string name = mode.ToString().TrimStart('e');
			toggles[(int)mode] = Toggle(parent, name, group, sheet, "OnPlayerInputChanged", (int)mode, name + " controls");
		}
		return toggles;
	}

	// A counter label that scrolls to a value, with its progress bar (and the unlock icon the XP counters show).
	static T Progress<T>(GameObject parent, string name) where T : ProgressScroller {
		// The label gets a disabled 0.25 s scale tween, the scroller component T, and a child bar
		// slider named name + "Bar".
		UILabel l = Label(parent, name);
		Tween<TweenScale>(l.gameObject, 0.25f);
		T ps = l.gameObject.AddComponent<T>();
		ps.Progress = Slider(l.gameObject, name + "Bar");
		// The as casts give null for other types, so only the matching branch below adds the
		// unlock icon and, for upgrades, the vehicle icon.
		VehicleProgress vp = ps as VehicleProgress;
		UpgradeProgress up = ps as UpgradeProgress;
		if (vp)
			vp.Unlock = Unlocked(l.gameObject, name + "Unlocked");
		if (up) {
			up.Unlock = Unlocked(l.gameObject, name + "Unlocked");
			up.VehicleIcon = Add<UISprite>(l.gameObject, name + "Vehicle");
		}
		return ps;
	}

	/// <summary>
	/// The icon gets disabled 1 s alpha and position tweens for FadeAndMove to drive.
	/// </summary>
	static FadeAndMove Unlocked(GameObject parent, string name) {
		GameObject go = Add<UISprite>(parent, name).gameObject;
		Tween<TweenAlpha>(go, 1f);
		Tween<TweenPosition>(go, 1f);
		return go.AddComponent<FadeAndMove>();
	}

	// A leaderboard: its rows (rank and name, value) in a vertical table that fills from the server's pages.
	static T Board<T>(GameObject parent, string name, string url) where T : Leaderboard {
		// The board is also a list item, so clicking it centers it in the board list.
		T lb = Add<T>(parent, name + "Board");
		Item(lb.gameObject);
		lb.URL = url;
		lb.Loading = Label(lb.gameObject, name + "Loading", "Loading...").gameObject;
		lb.ShowMe = Label(lb.gameObject, name + "ShowMe", "Show Me");
		// The ShowMe label is made clickable, and its clicks go to the board's OnShowMeToggle.
		lb.ShowMe.gameObject.AddComponent<UIButton>().onClick.Add(new EventDelegate(lb, "OnShowMeToggle"));
		GameObject view = Go(lb.gameObject, name + "View");
		view.AddComponent<UIPanel>();
		view.AddComponent<UIScrollView>().movement = UIScrollView.Movement.Vertical;
		lb.Wrap = Add<SSWrapTable>(view, name + "Rows");
		// Eight row slots are placed 100 units apart going down, Row0 at 0 and Row7 at −700.
		for (int i = 0; i < 8; i++) {
			GameObject row = Go(lb.Wrap.gameObject, "Row" + i);
			row.transform.localPosition = new Vector3(0f, -100f * i, 0f);
			Label(row, "Player");
			Label(row, "Score");
		}
		return lb;
	}
}
