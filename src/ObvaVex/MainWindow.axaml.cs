/*
 * Runs the launcher's main window. It wires injected services into the UI controls, restores the
 * last used session and the saved launch options at startup, and runs the install-then-launch
 * flow. Both the base version installer and the mod pack installer report progress through
 * InstallProgressHandler, which drives the shared download bar. InstallAndLaunch installs the base
 * version when VersionIsInstalled is false, installs the mod pack with the optional elements
 * ticked in the tree, warns if the default offline session is still in use, and then starts the
 * game with Config.LaunchOptions. Session and Config are shared state: the login, username and
 * options handlers write them, and the launch reads them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Platform;
using Solnodor.BririnexPack.ZenteRex.ModPacks;
using Solnodor.BririnexPack.ZenteRex.PackInfo;
using ObvaVex.Assets;
using ObvaVex.Managers;
using ObvaVex.Models;
using ObvaVex.Services;
using ObvaVex.Utils;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;
using NLog;
using TestOptionSelector.ViewModels;

namespace ObvaVex;

public partial class MainWindow : Window
{
    /// <summary>
    /// Prefix for Avalonia resource URIs. LoadLauncherCustomisation appends Customs/Icon.ico and
    /// Customs/Background.png to it.
    /// </summary>
    private const string BaseRessourceFolder = "avares://ObvaVex/";
    private readonly Configuration _config;
    private readonly IMinecraftLauncherService _launcher;
    private readonly ILoginService _loginService;
    private static readonly Logger logger = LogManager.GetCurrentClassLogger();
    private readonly SavedSessionManager _savedSessionManager;
    private readonly LauncherConfigurationManager _launcherConfigurationManager;
    /// <summary>
    /// Starts as a new instance and is replaced in LoadSavedConfig, which falls back to a new
    /// instance when the manager returns null.
    /// </summary>
    public LauncherConfiguration? Config { get; set; } = new();
    private readonly ModPackInstaller _packInstaller;
    private readonly PackInfo _packInfo;
    private readonly WebView2InstallationManager _webView2InstallationManager;


    /// <summary>
    /// Cached result of the install check. SetupComponentsAsync sets it, InstallAndLaunch checks it
    /// again after installing, and ForceReinstallClicked clears it so the next launch installs
    /// again.
    /// </summary>
    public bool VersionIsInstalled { get; set; }
    public ObservableCollection<OptionNode> OptionNodesSource { get; set; }
    /// <summary>
    /// Replaced by the restored, typed or newly logged-in session. InstallAndLaunch compares it
    /// with the default offline session to decide whether to warn.
    /// </summary>
    public ISession Session { get; set; } = OfflineSession.GetDefaultOfflineSession();

    public MainWindow(Configuration configuration, IMinecraftLauncherService launcher,
        ILoginService loginService, PackInfo packInfo, SavedSessionManager savedSessionManager,LauncherConfigurationManager configurationManager, WebView2InstallationManager webView2InstallationManager)
    {
        _packInfo = packInfo;
        _config = configuration;
        _webView2InstallationManager = webView2InstallationManager;
        _loginService = loginService;
        _savedSessionManager = savedSessionManager;
        _launcherConfigurationManager = configurationManager;
        _launcher = launcher;
        
      
        // Progress<int> posts its callback to the synchronization context captured when it is
        // constructed, here on the UI thread, so the handler can update controls.
        _launcher.InstallProgress = new Progress<int>(p =>
        {
            
            InstallProgressHandler("Minecraft " + _packInfo.FullVersionName, p);
        });

        // The mod pack installer works in the profile folder and labels its progress with the pack
        // name instead of the version name.
        _packInstaller = new ModPackInstaller(_packInfo, packInfo.ProfilePath)
        {
            InstallProgress = new Progress<int>(p =>
            {
                InstallProgressHandler(_packInfo.Name, p);
            }),

        };
        
        // Must run before the loaders below, because they write to named controls such as
        // tbxMemory and DownloadBar. Each async void loader runs until its first await and
        // finishes later.
        InitializeComponent();
        SetupComponentsAsync();
        LoadLauncherCustomisation();
        LoadLastSessionOrDefaultOffline();
        LoadSavedConfig();
        
    }

    private async void LoadSavedConfig()
    {
        // A null result is replaced by a fresh configuration, so the reads below still have an
        // object to work on.
        var config = await _launcherConfigurationManager.GetConfiguration();
        this.Config = config ?? new LauncherConfiguration();
        this.tbxMemory.Text = Config.LaunchOptions.AllocatedMb?.ToString();
        // Only the first JVM argument entry is shown. SaveLaunchOptionsClick writes the whole box
        // back as a one-element array.
        this.tbxJvmArguments.Text = Config.LaunchOptions.JvmArguments?[0];
        this.tbxScreenWidth.Text= Config.LaunchOptions.ScreenWidth?.ToString();
        this.tbxScreenHeight.Text= Config.LaunchOptions.ScreenHeight?.ToString();
        this.chkFullscreen.IsChecked = Config.LaunchOptions.Fullscreen;
    }

    private async void LoadLastSessionOrDefaultOffline()
    {
        var lastSession = await _savedSessionManager.GetLastUsedSession();

        if (lastSession is not null)
        {
            // A saved MicrosoftSession must be restored through the login service. If that returns
            // null, the window uses the default offline session instead of the saved one.
            if (lastSession is MicrosoftSession msession)
            {
                var restoredOrNull = await _loginService.RestoreSession(msession);
                Session = restoredOrNull ?? OfflineSession.GetDefaultOfflineSession();
            }
            else if (lastSession is OfflineSession)
            {
                // Offline sessions are used as saved, with no login step. A saved session of any
                // other type leaves Session unchanged.
                this.Session = lastSession;
            }
        }
        else
        {
            this.Session = OfflineSession.GetDefaultOfflineSession();
        }
        
        RefreshSessionDisplay();
    }

    private async Task RefreshSessionDisplay()
    {
        this.tbkUsernameDisplay.Text = Session.Username;
        // The name is shown first, then the head image is loaded asynchronously from
        // Session.HeadURI.
        this.imgUserDisplay.Source = await ImageHelper.Load(Session.HeadURI);
    }

    private void LoadLauncherCustomisation()
    {
        Title = "Obtedex 2 - powered by ObvaVex v0.2.0";
        using var iconCust = AssetLoader.Open(new Uri($"{BaseRessourceFolder}Customs/Icon.ico"));
        // The icon and the background are set only when their asset stream opens. The using
        // declarations dispose each stream at the end of the method, after the WindowIcon and
        // Bitmap have been built from it.
        if (iconCust != null) Icon = new WindowIcon(iconCust);

        using var bgCust = AssetLoader.Open(new Uri($"{BaseRessourceFolder}Customs/Background.png"));
        if (bgCust != null) Border.Background = new ImageBrush()
        {
            Source = new Avalonia.Media.Imaging.Bitmap(bgCust),
        };
    }

    private void InstallProgressHandler(string progressLib, int progressPercentage)
    {
        // Progress can arrive while the bars are hidden, for example after a launch has hidden
        // them, so both are shown again first. Example: a report of 42 from the pack installer
        // sets the bar to 42 and the text to "<pack name>: 42%".
        if (!DownloadBar.IsVisible || !DownloadBarDetails.IsVisible)
        {
            DownloadBar.IsVisible = true;
            DownloadBarDetails.IsVisible = true;
        }
        
        DownloadBar.Value = progressPercentage;
        DownloadBarDetails.Text = $"{progressLib}: {progressPercentage}%";
    }

    public async void SetupComponentsAsync()
    {
        PrepareOptionalModTree();
        this.tbkUsernameDisplay.Text = Session.Username;
        
        // The bar stays hidden until the first progress report or launch.
        DownloadBar.IsVisible = false;
        this.tbxMemory.Watermark = "2048";
        this.tbxScreenWidth.Watermark = "auto";
        this.tbxScreenHeight.Watermark = "auto";

        this.VersionIsInstalled = await _launcher.IsModpackVersionInstalledAsync();
    }

    public void PrepareOptionalModTree()
    {
        // Elements already present in the profile decide which options start ticked. When none are
        // present, the pack's own optional elements from GetOptionalElements(true) are used
        // instead.
        var presentOptionalMods = _packInstaller.GetPresentOptionalElements();

        if (!presentOptionalMods.Any())
            presentOptionalMods = _packInfo.GetOptionalElements(true);
        
        // One root node per optional category. InstallAndLaunch later reads each node's selection
        // through GetSelectedElements.
        optionTreeView.ItemsSource = new ObservableCollection<OptionNode>(
            _packInfo.OptionalCategories.Select(c =>
            {
                return OptionNode.FromModCategory(c, null, presentOptionalMods);
            })
        );
    }

    public void ChangeUsernameClick(object sender, RoutedEventArgs e)
    {
        // A blank or whitespace-only name is ignored, and the current session stays.
        if (!String.IsNullOrWhiteSpace(tbxUsername.Text))
        {
            Session = new OfflineSession(tbxUsername.Text);
            tbxUsername.Text = string.Empty;
            // Saving the new offline session lets LoadLastSessionOrDefaultOffline restore it at
            // the next start.
            _savedSessionManager.SaveSession(Session);
            RefreshSessionDisplay();
        }
    }
    
    public async void LaunchButtonClicked(object source, RoutedEventArgs args)
    {
        await InstallAndLaunch();
    }

    private async Task InstallAndLaunch()
    {
        try
        {
            DownloadBar.IsVisible = true;

            // The base version is installed only when missing. The install check then runs again
            // instead of assuming success.
            if(!VersionIsInstalled)
            {
                await _launcher.InstalModpackVersion();
                this.VersionIsInstalled = await _launcher.IsModpackVersionInstalledAsync();
            }

            // excludedTags stays empty, so no tags are excluded.
            var excludedTags = new List<string>();
            var autoSelectedOptionals = new List<ElementGroup>();

            if (this.optionTreeView.SelectedItems is not null)
            {
                // Every root item of the tree is cast to OptionNode and asked for its selected
                // elements, and the results are flattened into one list.
                autoSelectedOptionals.AddRange(
                    this.optionTreeView.Items.WhereNotNull()
                        .SelectMany(o => ((OptionNode)o).GetSelectedElements())
                );
            }

            var errors =
                await _packInstaller.Install(excludedTags, includedOptionalGroups: autoSelectedOptionals);
            
            // Any install error stops the launch. All errors are shown in one box, one per line,
            // then logged one by one, and the game is not started.
            if (errors.Count != 0)
            {
                await MessageBoxManager.GetMessageBoxStandard(
                    Assets.Resources.Error,
                    string.Join("\n", errors)
                ).ShowAsync();
                
                foreach (var err in errors)
                {
                    logger.Error(err);
                }
                return;
            }
            
            // Launching with the default offline session asks the user first, and answering No
            // cancels the launch.
            if (Session.Equals(OfflineSession.GetDefaultOfflineSession()))
            {
                var promptResult = await MessageBoxManager.GetMessageBoxStandard(
                    Assets.Resources.DefaultUsername,
                    Assets.Resources.DefaultUsernameWarning,
                    ButtonEnum.YesNo
                ).ShowAsync();
            
                if (promptResult.HasFlag(ButtonResult.No)) return;
            }
            DownloadBarDetails.IsVisible = true;
            DownloadBar.IsVisible = true;
            DownloadBarDetails.Text = "Launching...";

            DownloadBar.Value = 100;
            await _launcher.StartModpack(this.Session, this.Config.LaunchOptions);
            DownloadBarDetails.IsVisible = false;
            DownloadBar.IsVisible = false;
            
            // The window closes only when the box is ticked. A null state keeps it open.
            if (this.cbCloseAfterInstall.IsChecked.HasValue)
            {
                if (this.cbCloseAfterInstall.IsChecked.Value)
                {
                    this.Close();
                }
            }

        }
        catch (Exception e)
        {
            // The exception is logged and shown here, as nothing above the click handler catches it.
            logger.Log(LogLevel.Error, e.Message, e);
            await MessageBoxManager.GetMessageBoxStandard(
                    Assets.Resources.Error,
                    string.Format(Assets.Resources.SomethingWentWrong, e.Message))
                .ShowAsync();
        }
    }

    private async void OpenModpackFolderClicked(object? sender, RoutedEventArgs e)
    {
        try
        {
            // The folder is opened with explorer.exe only when it exists. Otherwise an error box
            // is shown.
            if (new DirectoryInfo(this._packInfo.ProfilePath).Exists)
            {
                System.Diagnostics.Process.Start("explorer.exe", this._packInfo.ProfilePath);
            }
            else
            {
                await MessageBoxManager.GetMessageBoxStandard(
                    Assets.Resources.Error,
                    Assets.Resources.CannotOpenModpackFolder
                ).ShowAsync();
            }
        }
        catch (Exception exc)
        {
            logger.Log(LogLevel.Error, exc.Message, exc);
            await MessageBoxManager.GetMessageBoxStandard(
                    Assets.Resources.Error,
                    string.Format(Assets.Resources.SomethingWentWrong, exc.Message))
                .ShowAsync();
        }
    }

    private async void ForceReinstallClicked(object? sender, RoutedEventArgs e)
    {
        var promptResult = await MessageBoxManager.GetMessageBoxStandard(
            Assets.Resources.FullReinstall,
            Assets.Resources.FullReinstallWarning,
            ButtonEnum.YesNo
        ).ShowAsync();

        if (promptResult == ButtonResult.Yes)
        {
            try
            {
                DirectoryInfo profileDirInfo = new DirectoryInfo(this._packInfo.ProfilePath);
                // Every top-level subfolder except "saves" is deleted recursively, and every
                // top-level file is deleted, so the saves folder survives the reinstall.
                foreach (DirectoryInfo subDir in profileDirInfo.GetDirectories())
                    if (subDir.Name != "saves")
                        subDir.Delete(true);

                foreach (FileInfo fileInfo in profileDirInfo.GetFiles())
                    fileInfo.Delete();
                
                // Clearing the flag makes the InstallAndLaunch call below reinstall the base
                // version.
                this.VersionIsInstalled = false;

                await MessageBoxManager.GetMessageBoxStandard(
                    Assets.Resources.Done, 
                    Assets.Resources.FullReinstallDone).ShowAsync();
                
                await InstallAndLaunch();
            }
            catch (Exception exc)
            {
                logger.Log(LogLevel.Error, exc.Message, exc);
                await MessageBoxManager.GetMessageBoxStandard(
                        Assets.Resources.Error, 
                        string.Format(Assets.Resources.SomethingWentWrong, exc.Message))
                    .ShowAsync();
            }
        }
    }

    private async void MicrosoftLoginClick(object? sender, RoutedEventArgs e)
    {
        // If the web view runtime is missing, the user may install it. Declining returns without
        // logging in.
        if (!_webView2InstallationManager.IsWebView2Available())
        {
            var promptResult = await MessageBoxManager.GetMessageBoxStandard(
                "WebView2 Required",
                "Loggin into an MS account require the WebView2 runtime, would you like to install it now (the installation can take a few minutes) ?",
                ButtonEnum.YesNo
            ).ShowAsync();

            if (promptResult == ButtonResult.Yes)
            {
                await _webView2InstallationManager.InstallWebView2();
            }
            else return;
        }
        
        var maybeSession = await _loginService.GetNewSession();
        
        // A null session leaves the current session and the display unchanged.
        if (maybeSession is not null)
        {
            this.Session = maybeSession;
            await _savedSessionManager.SaveSession(this.Session);
            await RefreshSessionDisplay();
        }
    }

    private async void SaveLaunchOptionsClick(object? sender, RoutedEventArgs e)
    {
        // Blank number boxes become null. Non-numeric text is shown in an error box, and then
        // nothing is changed or saved.
        var notANumber = new[] { this.tbxMemory.Text, this.tbxScreenWidth.Text, this.tbxScreenHeight.Text }
            .FirstOrDefault(t => !string.IsNullOrWhiteSpace(t) && !int.TryParse(t, out _));
        if (notANumber is not null)
        {
            await MessageBoxManager.GetMessageBoxStandard(
                Assets.Resources.Error,
                string.Format(Assets.Resources.SomethingWentWrong, $"\"{notANumber}\" is not a whole number")
            ).ShowAsync();
            return;
        }
        // The check above ensures int.Parse succeeds here: each box is either blank, which is
        // stored as null, or holds a whole number. Example: memory "4096" stores 4096, and a blank
        // width stores null.
        Config.LaunchOptions.AllocatedMb = string.IsNullOrWhiteSpace(this.tbxMemory.Text) ? null : int.Parse(this.tbxMemory.Text);
        // Any non-null text, even an empty string, is stored as a one-element array.
        Config.LaunchOptions.JvmArguments = this.tbxJvmArguments.Text is null ? null : [this.tbxJvmArguments.Text];
        Config.LaunchOptions.ScreenWidth = string.IsNullOrWhiteSpace(this.tbxScreenWidth.Text) ? null : int.Parse(this.tbxScreenWidth.Text);
        Config.LaunchOptions.ScreenHeight = string.IsNullOrWhiteSpace(this.tbxScreenHeight.Text) ? null : int.Parse(this.tbxScreenHeight.Text);
        Config.LaunchOptions.Fullscreen= this.chkFullscreen.IsChecked ?? false;
        
        
        // The whole Config is saved, including parts this window does not edit.
        await _launcherConfigurationManager.SaveConfiguration(this.Config);
    }
    
    public void TreeStateCheckboxClick(Object sender, RoutedEventArgs e)
    {
        var cb = e.Source as CheckBox;

        // When a click leaves a three-state checkbox at null, it is set to false, so the user
        // cannot select the indeterminate state directly.
        if (!cb!.IsChecked.HasValue)
            cb.IsChecked = false;
    }
}
