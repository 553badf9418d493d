/*
 * Builds the main scene by hand and wires each script's inspector fields as a scene file would.
 * Build creates the root objects and the managers, makes the eight tab pages with their tab
 * buttons, then passes each page to a Build* helper that creates that page's children and assigns
 * them to its manager. The small helpers at the end (Btn, Txt, Bg, Checkmark, Drop, Hidden and
 * others) each create one named child through SceneUtil.Child and set up its start state. The four
 * roots are switched on only after every reference is assigned, so components on them wake up with
 * their fields already filled.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The main scene: the objects, components and inspector fields that the scripts use, as the scene
/// file would hold them. Buttons carry no click listeners: the console calls their methods.
/// Roots: Main, HevLogger, HevSequencers, Canvas. Under Canvas: the managers (named after their
/// class), MainUI (header, tab buttons, connect buttons), Panel with the main tabs' pages, the
/// hidden panels, the layout editor, the option popup and the progress frame.
/// </summary>
public static class MainScene
{
    // LsParameterTab's fields: the pattern settings of the selected pattern and input.
    const string FieldLetters = "abczydefghijklmnorstuv";

    public static void Build()
    {
        var mainObject = SceneUtil.Root("Main");
        // The managers are created before the pages because the page helpers write into their
        // fields, and MainManager's references are filled in later, once every manager exists.
        var main = mainObject.AddComponent<MainManager>();

        var loggerObject = SceneUtil.Root("HevLogger");
        var logger = loggerObject.AddComponent<HevLogger>();
        logger.fanAlermText = Txt(loggerObject.transform, "FanAlermText");
        logger.temperatureAlermText = Txt(loggerObject.transform, "TemperatureAlermText");

        // Parent of the sequencers that the sequence rows create.
        var sequencers = SceneUtil.Root("HevSequencers");

        var canvasObject = SceneUtil.Root("Canvas");
        canvasObject.AddComponent<Canvas>();
        canvasObject.AddComponent<CanvasScaler>().referenceResolution = new Vector2(800, 450);
        canvasObject.GetComponent<RectTransform>().sizeDelta = new Vector2(800, 450);
        var canvas = canvasObject.transform;

        SceneUtil.Child<Image>(canvas, "BackGround");

        // The layout editor: MainTabController.Start shows LayoutUIControl.
        var layoutUIControl = Hidden(canvas, "LayoutUIControl");
        // The control itself is made active, so showing its hidden parent LayoutUIControl is
        // enough to show it.
        SharedScene.BuildTestUIControl(layoutUIControl.transform).SetActive(true);

        // Managers that stay active whatever the tab.
        var layoutSet = SceneUtil.Child<LayoutSetManager>(canvas, "LayoutSetManager");
        var lsSelect = SceneUtil.Child<LsSelectManager>(canvas, "LsSelectManager");
        var liveOperation = SceneUtil.Child<LiveOperationManager>(canvas, "LiveOperationManager");
        var netSet = SceneUtil.Child<NetSetBackUpTabManager>(canvas, "NetSetBackUpTabManager");
        var mainTab = SceneUtil.Child<MainTabController>(canvas, "MainTabController");

        // Header and the buttons around it.
        var mainUI = SceneUtil.Child(canvas, "MainUI").transform;
        main.versionText = Txt(mainUI, "VersionText");
        // The start state is disconnected: the connected label is hidden right away, while the
        // not-connected label stays visible.
        main.normalMessageLabel = Txt(mainUI, "NormalMessageLabel", "接続中").gameObject;
        main.normalMessageLabel.SetActive(false);
        main.notConnectedMessageLabel = Txt(mainUI, "NotConnectedMessageLabel", "未接続").gameObject;
        main.fanAlermLabel = Hidden(Txt(mainUI, "FanAlermLabel", "ファン異常").gameObject);
        main.temperatureAlermLabel = Hidden(Txt(mainUI, "TemperatureAlermLabel", "温度異常").gameObject);
        main.alermNotificationImage = Hidden(SceneUtil.Child<Image>(mainUI, "AlermNotificationImage").gameObject);
        main.commandInputField = SceneUtil.Child<InputField>(mainUI, "CommandInputField");
        // Buttons are grouped into two arrays: ConnectButton and SerialConnectButton in one, and
        // the disconnect, load-all and send-command buttons in the other.
        main.btnFalseDuringConnect = new[] { Btn(mainUI, "ConnectButton"), Btn(mainUI, "SerialConnectButton") };
        main.btnTrueDuringConnect = new[] { Btn(mainUI, "DisconnectButton"), Btn(mainUI, "LoadAllPatternsButton"), Btn(mainUI, "SendCommandButton") };

        // Main tabs: 0 layout, 1 layout set, 2 input/output, 3 live operation, 4 SW info, 5 DOD,
        // 6 sequence, 7 network settings and backup.
        string[] pageNames = { "LayoutViewPanel", "LayoutPanel", "InputOutputPanel", "LiveOperationPanel", "SwInfoPanel", "DodPanel", "SequencePanel", "NetSetBackUpPanel" };
        var tabButtons = SceneUtil.Child(mainUI, "TabButtons").transform;
        var panel = SceneUtil.Child(canvas, "Panel").transform;
        var pages = new GameObject[pageNames.Length];
        var tabButtonBgs = new GameObject[pageNames.Length];
        var tabButtonList = new Button[pageNames.Length];
        // Index i ties together page i, TabButton i and that button's Bg. For example, i = 3 gives
        // LiveOperationPanel, TabButton3 and TabButton3/Bg. The same arrays go to
        // MainTabController, so the order of pageNames is the tab numbering.
        for (int i = 0; i < pageNames.Length; i++)
        {
            // Active at load, as in the scene: their scripts start with it, then the first
            // MainTabController.Update shows the layout tab alone.
            pages[i] = SceneUtil.Child<Image>(panel, pageNames[i]).gameObject;
            // Each page gets a Title label showing its own object name, tagged so that its colour
            // follows the theme.
            Label(pages[i].transform, "Title", pageNames[i]);
            tabButtonList[i] = Btn(tabButtons, "TabButton" + i);
            tabButtonBgs[i] = Bg(tabButtonList[i].transform);
        }
        main.tabBgObjects = pages;

        // The page indices match pageNames. Pages 0 and 5 get no helper, so they hold only their
        // Title. BuildSequence returns its manager because MainManager needs it further down.
        BuildLayoutSet(pages[1].transform, layoutSet, lsSelect);
        BuildInputOutput(pages[2].transform);
        BuildLiveOperation(pages[3].transform, liveOperation);
        BuildSwInfo(pages[4].transform);
        var sequenceSet = BuildSequence(pages[6].transform, main, mainTab, sequencers);
        BuildNetSet(pages[7].transform, netSet, main);

        // Hidden panels.
        main.quitConfirmPanel = Hidden(canvas, "QuitConfirmPanel");
        main.allPatternLoadConfirmPanel = Hidden(canvas, "AllPatternLoadConfirmPanel");
        var tabChangeConfirmPanel = Hidden(canvas, "TabChangeConfirmPanel");
        main.serialPanel = SceneUtil.Child(canvas, "SerialPanel");
        main.sendHistoryPanel = Hidden(canvas, "SendHistoryPanel");
        main.recieveHistoryPanel = Hidden(canvas, "RecieveHistoryPanel");
        // The log history: TestSocket fills its three texts every frame while shown.
        main.logHistoryPanel = Hidden(canvas, "LogHistoryPanel");
        // The three text children use the same names as those under the debug scene's TestSocket
        // object.
        main.logHistoryPanel.AddComponent<TestSocket>();
        Txt(main.logHistoryPanel.transform, "TextSendLog");
        Txt(main.logHistoryPanel.transform, "TextReceiveLog");
        Txt(main.logHistoryPanel.transform, "TextFormattedLog");

        // These two are built after the pages and panels, so as later siblings under Canvas they
        // draw on top of them.
        SharedScene.BuildOptionPopup(canvas);
        SharedScene.BuildProgressFrame(canvas);

        // The references are assigned only here because sequenceSet exists only after
        // BuildSequence has run.
        main.layoutSetManager = layoutSet;
        main.liveOperationManager = liveOperation;
        main.logger = logger;
        main.netSetBackUpTabManager = netSet;
        main.sequenceSetManager = sequenceSet;

        mainTab.tabs = pages;
        mainTab.mainManager = main;
        mainTab.mainUI = mainUI.gameObject;
        mainTab.tabChangeButtonBGs = tabButtonBgs;
        mainTab.tabChangeConfirmPanel = tabChangeConfirmPanel;
        mainTab.layoutSetManager = layoutSet;
        mainTab.liveOperationManager = liveOperation;
        mainTab.tabButtons = tabButtonList;

        // Activation comes last, after all fields are set. Roots made by SceneUtil.Root stay
        // inactive until this point, which is why DebugScene ends the same way.
        foreach (var root in new[] { mainObject, loggerObject, sequencers, canvasObject })
        {
            root.SetActive(true);
        }
    }

    /// <summary>
    /// Page 1: pattern and input buttons, copy mode, confirm panels, the sub tabs (layout info and
    /// LsParameterTab with the field buttons), and the old LsSelectManager's own buttons.
    /// </summary>
    static void BuildLayoutSet(Transform page, LayoutSetManager layoutSet, LsSelectManager lsSelect)
    {
        layoutSet.lsLayoutButtonBg = Bg(Btn(page, "LayoutButton").transform);
        // Buttons names its children from 1: InputButton1 to InputButton4 and PatternButton1 to
        // PatternButton8.
        var inputButtons = Buttons(page, "InputButton", 4);
        var patternButtons = Buttons(page, "PatternButton", 8);
        // Select(Bg) adds a hidden Bg child to each button and keeps the order, so BG index k
        // belongs to button k + 1.
        layoutSet.inputButtonBGs = inputButtons.Select(Bg).ToArray();
        layoutSet.patternButtonBGs = patternButtons.Select(Bg).ToArray();
        var copyToggle = Btn(page, "CopyToggle");
        layoutSet.isCopyToggleBg = Bg(copyToggle.transform);
        var saveButton = Btn(page, "SaveButton");
        layoutSet.isEditingAttentionText = Hidden(Txt(page, "EditingAttentionText", "編集中").gameObject);
        layoutSet.patternChangeConfirmPanel = Hidden(page, "PatternChangeConfirmPanel");
        layoutSet.patternCopyConfirmPanel = Hidden(page, "PatternCopyConfirmPanel");
        layoutSet.patternCopyConfirmLabel = Txt(layoutSet.patternCopyConfirmPanel.transform, "Label");
        // This array holds six buttons: the four input buttons, then the copy toggle and the save
        // button. The pattern buttons are not part of it.
        layoutSet.buttons = inputButtons.Concat(new[] { copyToggle, saveButton }).ToArray();

        var subTab = SceneUtil.Child<LsSubTabController>(page, "LsSubTabController");
        var layoutInfoTab = SceneUtil.Child(page, "LsLayoutTab");
        var parameterTab = SceneUtil.Child(page, "LsParameterTab").transform;
        // Tab 0 is the layout info and tab 1 is the parameter tab holding the field buttons.
        subTab.tabs = new[] { layoutInfoTab, parameterTab.gameObject };
        layoutSet.lsTabController = subTab;

        // There are 22 letters, so 22 Field_ objects. Each one's id is "p1A" followed by its
        // letter: 'a' gives "p1Aa", and the fourth letter, 'z', gives "p1Az".
        foreach (char letter in FieldLetters)
        {
            var field = SceneUtil.Child<LsFieldAction>(parameterTab, "Field_" + letter);
            // The Button is added next to LsFieldAction, so the field object itself can be clicked
            // by name from the console.
            field.gameObject.AddComponent<Button>();
            field.fieldId = "p1A" + letter;
            field.fieldText = Txt(field.transform, "FieldText");
        }
        var title = SceneUtil.Child<GpTextFieldAction>(parameterTab, "InputTitleField");
        title.gameObject.AddComponent<Button>();
        title.fieldId = "i1Fc";
        layoutSet.gpTextFieldAction = title;

        // The old controllers, each with buttons of its own.
        var lsSelectTransform = lsSelect.transform;
        // The older controllers each get their own LayoutButton, InputButton and PatternButton
        // children under their own transform, so no Bg object is shared with layoutSet.
        lsSelect.lsLayoutButtonBg = Bg(Btn(lsSelectTransform, "LayoutButton").transform);
        lsSelect.inputButtonBGs = Buttons(lsSelectTransform, "InputButton", 4).Select(Bg).ToArray();
        lsSelect.patternButtonBGs = Buttons(lsSelectTransform, "PatternButton", 8).Select(Bg).ToArray();

        var patternButtonController = SceneUtil.Child<LsPatternButtonController>(page, "LsPatternButtonController");
        var controllerTransform = patternButtonController.transform;
        patternButtonController.lsLayoutButtonBg = Bg(Btn(controllerTransform, "LayoutButton").transform);
        patternButtonController.inputButtonBGs = Buttons(controllerTransform, "InputButton", 4).Select(Bg).ToArray();
        patternButtonController.patternButtonBGs = Buttons(controllerTransform, "PatternButton", 8).Select(Bg).ToArray();
    }

    /// <summary>Page 2: two sub tabs with their buttons.</summary>
    static void BuildInputOutput(Transform page)
    {
        var controller = SceneUtil.Child<InputOutputTabController>(page, "InputOutputTabController");
        // Tabs and button BGs line up by index: 0 is the input settings and 1 is the output
        // settings.
        controller.tabs = new[] { SceneUtil.Child(page, "InputSetTab"), SceneUtil.Child(page, "OutputSetTab") };
        controller.tabChangeButtonBGs = new[] { Bg(Btn(page, "InputSetTabButton").transform), Bg(Btn(page, "OutputSetTabButton").transform) };
    }

    /// <summary>Page 3: input and pattern buttons, the test pattern button, the info texts.</summary>
    static void BuildLiveOperation(Transform page, LiveOperationManager liveOperation)
    {
        liveOperation.inputButtonBGs = Buttons(page, "InputButton", 4).Select(Bg).ToArray();
        liveOperation.patternButtonBGs = Buttons(page, "PatternButton", 8).Select(Bg).ToArray();
        var testPatternButton = Btn(page, "TestPatternButton").transform;
        liveOperation.testPatternButtonText = Txt(testPatternButton, "Text", "カラーバー出力");
        // Each of the two test pattern buttons gets its own three Image children, with only Image0
        // shown.
        liveOperation.testPatternButtonImages = TestPatternImages(testPatternButton);
        liveOperation.testPatternStatusText = Txt(page, "TestPatternStatusText", "オフ");
        liveOperation.input1InfoText = Txt(page, "Input1InfoText");
        liveOperation.input2InfoText = Txt(page, "Input2InfoText");
        liveOperation.input3InfoText = Txt(page, "Input3InfoText");
        liveOperation.input4InfoText = Txt(page, "Input4InfoText");
        liveOperation.outputInfoText = Txt(page, "OutputInfoText");

        // The older controller of this screen, with buttons of its own.
        var tabController = SceneUtil.Child<LiveOperationTabController>(page, "LiveOperationTabController");
        var controllerTransform = tabController.transform;
        // This is an empty array rather than null, so the controller's tabs field is always set.
        tabController.tabs = new GameObject[0];
        tabController.inputButtonBGs = Buttons(controllerTransform, "InputButton", 4).Select(Bg).ToArray();
        tabController.patternButtonBGs = Buttons(controllerTransform, "PatternButton", 8).Select(Bg).ToArray();
        var controllerTestButton = Btn(controllerTransform, "TestPatternButton").transform;
        tabController.testPatternButtonText = Txt(controllerTestButton, "Text", "テストパターン出力");
        tabController.testPatternButtonImages = TestPatternImages(controllerTestButton);
    }

    /// <summary>Page 4: pages turned by SequentialTabController.</summary>
    static void BuildSwInfo(Transform page)
    {
        var controller = SceneUtil.Child<SequentialTabController>(page, "SequentialTabController");
        // The pages are turned in array order: SwInfoPage1 first, then SwInfoPage2.
        controller.tabs = new[] { SceneUtil.Child(page, "SwInfoPage1"), SceneUtil.Child(page, "SwInfoPage2") };
    }

    /// <summary>
    /// Page 6: the sequence list, the selected sequence's state and the edit popup. The manager sits
    /// in the page, so its Start (which builds the rows) runs when the page is first shown.
    /// </summary>
    static SequenceSetManager BuildSequence(Transform page, MainManager main, MainTabController mainTab, GameObject sequencers)
    {
        var manager = SceneUtil.Child<SequenceSetManager>(page, "SequenceSetManager");
        manager.mainManager = main;
        manager.mainTabController = mainTab;
        manager.sequencerObjectParent = sequencers;
        // ScrollContent returns the Content object, not the scroll object, so the sequence rows
        // are created under SequenceList/Viewport/Content.
        manager.sequenceScrollContentParent = ScrollContent(page, "SequenceList");
        manager.addNewSequenceButton = Btn(page, "AddNewSequenceButton");
        manager.editSequenceButton = Btn(page, "EditSequenceButton");
        manager.deleteSequenceButton = Btn(page, "DeleteSequenceButton");
        manager.nowPatternText = Txt(page, "NowPatternText");
        manager.nowIndexText = Txt(page, "NowIndexText");
        manager.remainingTimeText = Txt(page, "RemainingTimeText");
        // Update finds the buttons from the texts' parents.
        manager.prevPatternText = Txt(Btn(page, "PrevPatternButton").transform, "Text");
        manager.nextPatternText = Txt(Btn(page, "NextPatternButton").transform, "Text");

        manager.sequenceSetPopup = Hidden(page, "SequenceSetPopup");
        var inner = SceneUtil.Child(manager.sequenceSetPopup.transform, "SequenceSetInnerDiv").transform;
        manager.titleInputField = SceneUtil.Child<InputField>(SceneUtil.Child(inner, "Div1").transform, "InputField");
        manager.isRepeatCheckmark = Checkmark(inner, "RepeatToggle");
        // This makes seven checkmarks, DowToggle0 to DowToggle6, where the array index equals the
        // number in the name.
        manager.dowCheckmarks = Enumerable.Range(0, 7).Select(i => Checkmark(inner, "DowToggle" + i)).ToArray();
        manager.scNotUseCheckmark = Checkmark(inner, "ScheduleNotUseToggle");
        manager.scUseDayOfWeekCheckmark = Checkmark(inner, "ScheduleDayOfWeekToggle");
        manager.scUseDateCheckmark = Checkmark(inner, "ScheduleDateToggle");
        manager.scUseTimeCheckmark = Checkmark(inner, "ScheduleTimeToggle");
        // The three covers are created active, unlike the checkmarks, which start hidden.
        manager.dayOfWeekCover = SceneUtil.Child(inner, "DayOfWeekCover");
        manager.dateCover = SceneUtil.Child(inner, "DateCover");
        manager.timeCover = SceneUtil.Child(inner, "TimeCover");

        // Patterns 1 to 8 here; PsDropDownSetUp adds 9 to 63.
        manager.patternDropdown = Drop(inner, "PatternDropdown", Enumerable.Range(1, 8).Select(i => i.ToString()).ToArray());
        manager.patternDropdown.gameObject.AddComponent<PsDropDownSetUp>();
        manager.durHourInputField = SceneUtil.Child<InputField>(inner, "DurHourInputField");
        manager.durMinuteInputField = SceneUtil.Child<InputField>(inner, "DurMinuteInputField");
        manager.durSecondInputField = SceneUtil.Child<InputField>(inner, "DurSecondInputField");
        manager.patternScrollContentParent = ScrollContent(inner, "PatternList");

        // The begin and end date and time fields are plain InputFields, one each for year, month,
        // day, hour, minute and second, with no options or start text set here.
        manager.beginDateYearInputField = SceneUtil.Child<InputField>(inner, "BeginDateYearInputField");
        manager.beginDateMonthInputField = SceneUtil.Child<InputField>(inner, "BeginDateMonthInputField");
        manager.beginDateDayInputField = SceneUtil.Child<InputField>(inner, "BeginDateDayInputField");
        manager.endDateYearInputField = SceneUtil.Child<InputField>(inner, "EndDateYearInputField");
        manager.endDateMonthInputField = SceneUtil.Child<InputField>(inner, "EndDateMonthInputField");
        manager.endDateDayInputField = SceneUtil.Child<InputField>(inner, "EndDateDayInputField");
        manager.beginTimeHourInputField = SceneUtil.Child<InputField>(inner, "BeginTimeHourInputField");
        manager.beginTimeMinuteInputField = SceneUtil.Child<InputField>(inner, "BeginTimeMinuteInputField");
        manager.beginTimeSecondInputField = SceneUtil.Child<InputField>(inner, "BeginTimeSecondInputField");
        manager.endTimeHourInputField = SceneUtil.Child<InputField>(inner, "EndTimeHourInputField");
        manager.endTimeMinuteInputField = SceneUtil.Child<InputField>(inner, "EndTimeMinuteInputField");
        manager.endTimeSecondInputField = SceneUtil.Child<InputField>(inner, "EndTimeSecondInputField");
        return manager;
    }

    /// <summary>Page 7: TCP/UDP and serial settings, their checks, the confirm panels, dark mode.</summary>
    static void BuildNetSet(Transform page, NetSetBackUpTabManager netSet, MainManager main)
    {
        // Checkmark returns the hidden Checkmark image, not the toggle button, so both connection
        // types start unchecked.
        netSet.tcpIpCheckmarkObj = Checkmark(page, "TcpIpToggle");
        netSet.rs232cCheckmarkObj = Checkmark(page, "Rs232cToggle");

        var tcpIpDiv = SceneUtil.Child(page, "TcpIpDiv").transform;
        netSet.ipAddressInputField = SceneUtil.Child<InputField>(tcpIpDiv, "IpAddressInputField");
        netSet.portInputField = SceneUtil.Child<InputField>(tcpIpDiv, "PortInputField");
        // The options are appended in order, so value 0 is TCP and value 1 is UDP.
        netSet.protocolDropdown = Drop(tcpIpDiv, "ProtocolDropdown", "TCP", "UDP");
        netSet.tcpIpDivCoverObj = SceneUtil.Child(tcpIpDiv, "Cover");

        var rs232cDiv = SceneUtil.Child(page, "Rs232cDiv").transform;
        // No options are passed, so this dropdown is created empty.
        netSet.serialPortDropdown = Drop(rs232cDiv, "SerialPortDropdown");
        netSet.serialBaudrateDropdown = Drop(rs232cDiv, "SerialBaudrateDropdown", "9600", "19200", "38400");
        // The not-found message starts hidden under Rs232cDiv, next to that div's Cover.
        netSet.serialPortNotFoundMessage = Hidden(Txt(rs232cDiv, "SerialPortNotFoundMessage", "シリアルポートが見つかりません").gameObject);
        netSet.rs232cDivCoverObj = SceneUtil.Child(rs232cDiv, "Cover");

        var validation = SceneUtil.Child<SocketOptionsValidation>(page, "SocketOptionsValidation");
        // The validator gets the same InputField instances that netSet holds, so both see the same
        // text.
        validation.ipInput = netSet.ipAddressInputField;
        validation.portInput = netSet.portInputField;
        validation.ipErrorMsg = Hidden(Txt(tcpIpDiv, "IpErrorMsg").gameObject);
        validation.portErrorMsg = Hidden(Txt(tcpIpDiv, "PortErrorMsg").gameObject);

        netSet.factoryResetConfirmPanel = Hidden(page, "FactoryResetConfirmPanel");
        netSet.backupSaveConfirmPanel = Hidden(page, "BackupSaveConfirmPanel");
        netSet.backupLoadConfirmPanel = Hidden(page, "BackupLoadConfirmPanel");
        // Both dark mode highlight BGs start hidden.
        netSet.darkModeOnBG = Bg(Btn(page, "DarkModeOnButton").transform);
        netSet.darkModeOffBG = Bg(Btn(page, "DarkModeOffButton").transform);

        // MainManager gets the very objects created above, two input fields and three dropdowns,
        // and no copies.
        main.connectOptionInputs = new[] { netSet.ipAddressInputField, netSet.portInputField };
        main.connectOptionDrops = new[] { netSet.protocolDropdown, netSet.serialPortDropdown, netSet.serialBaudrateDropdown };
    }

    /// <summary>Three images of a test pattern button, the first shown.</summary>
    static GameObject[] TestPatternImages(Transform button)
    {
        // Index 0 gives a visible Image0, while indexes 1 and 2 give Image1 and Image2, both
        // hidden.
        return Enumerable.Range(0, 3)
            .Select(i => i == 0 ? SceneUtil.Child<Image>(button, "Image0").gameObject : Hidden(SceneUtil.Child<Image>(button, "Image" + i).gameObject))
            .ToArray();
    }

    /// <summary>name/Viewport/Content, the parent that rows are made under.</summary>
    static GameObject ScrollContent(Transform parent, string name)
    {
        // A ScrollRect is added to the outer object, and Viewport and Content are created as
        // nested children beneath it.
        var scroll = SceneUtil.Child(parent, name);
        scroll.AddComponent<ScrollRect>();
        return SceneUtil.Child(SceneUtil.Child(scroll.transform, "Viewport").transform, "Content");
    }

    /// <summary>Buttons name1..nameN.</summary>
    static Button[] Buttons(Transform parent, string name, int count)
    {
        // Range(1, count) makes the suffixes start at 1. For example, count 8 gives the names
        // name1 to name8.
        return Enumerable.Range(1, count).Select(i => Btn(parent, name + i)).ToArray();
    }

    /// <summary>A button's highlight image "Bg", hidden.</summary>
    static GameObject Bg(Component button)
    {
        // The result is always a hidden child named "Bg" under the button, which callers keep as
        // that button's highlight.
        return Hidden(SceneUtil.Child<Image>(button.transform, "Bg").gameObject);
    }

    /// <summary>A check box name with its hidden "Checkmark".</summary>
    static GameObject Checkmark(Transform parent, string name)
    {
        // A button with the given name is created, and only its hidden Checkmark child is
        // returned.
        return Hidden(SceneUtil.Child<Image>(Btn(parent, name).transform, "Checkmark").gameObject);
    }

    static Button Btn(Transform parent, string name)
    {
        return SceneUtil.Child<Button>(parent, name);
    }

    static Text Txt(Transform parent, string name, string text = "")
    {
        // The text is always overwritten, with "" when the caller gives none.
        var label = SceneUtil.Child<Text>(parent, name);
        label.text = text;
        return label;
    }

    /// <summary>A text whose colour follows the theme (tag Label).</summary>
    static Text Label(Transform parent, string name, string text)
    {
        var label = Txt(parent, name, text);
        // The "Label" tag marks the text as one whose colour follows the theme.
        label.gameObject.tag = "Label";
        return label;
    }

    static Dropdown Drop(Transform parent, string name, params string[] options)
    {
        var dropdown = SceneUtil.Child<Dropdown>(parent, name);
        // AddOptions appends to any existing list. With no options passed, the list stays empty.
        dropdown.AddOptions(options.Select(o => new Dropdown.OptionData(o)).ToList());
        return dropdown;
    }

    /// <summary>A new child that starts hidden.</summary>
    static GameObject Hidden(Transform parent, string name)
    {
        // This creates the child and hides it in one step.
        return Hidden(SceneUtil.Child(parent, name));
    }

    static GameObject Hidden(GameObject gameObject)
    {
        // The same object is returned, so a call can be wrapped around a creation and assigned in
        // a single line.
        gameObject.SetActive(false);
        return gameObject;
    }
}
