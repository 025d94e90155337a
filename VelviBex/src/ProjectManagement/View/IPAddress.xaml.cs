/*
 * Provides a modal dialog that either stores an IP address typed into four group text boxes on the
 * project's connection data, or connects to a cloud web socket with an email address and lets the
 * user pick one of the listed resources. On the typed path, IPChanged keeps each group short and
 * moves focus between groups, a validation error count gates OK, and ok_Click writes the address
 * back. On the cloud path, StartCloudConnection opens the socket and captures the UI dispatcher.
 * Socket messages then arrive in TempWebSocketOnOnMessage, which posts SendWsMessage to request
 * the resource list or posts RunProjectFromWs to handle the reply. RunProjectFromWs fills
 * _clientResources, shows the selection dialog that sets _myServer, replaces the connection data
 * and finally asks for a password.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Security.Authentication;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using VelviBex.ProjectManagement.Model;
using VelviBex.ProjectManagement.ViewModel;
using VelviBex.Utils;
using Newtonsoft.Json;
using PCBConnection;
using SuperSocket.ClientEngine;
using WebSocket4Net;
using WebSocket = WebSocket4Net.WebSocket;
using ErrorEventArgs = SuperSocket.ClientEngine.ErrorEventArgs;

namespace VelviBex.ProjectManagement.View
{
  /// <summary>
  /// Interaction logic for IPAddress.xaml
  /// </summary>
  public partial class IPAddress : Window
  {
    #region Private Data Members
    enum LoadingFrom
    {
      undefined,
      searching,
      running,
      manage
    }

    /// <summary>
    /// Project whose PcbModel.ConnectionData is read when the dialog opens and replaced or updated
    /// by OK or by the cloud path.
    /// </summary>
    readonly ProjectModel projectModel;
    private readonly IPAddressVM viewModel;
    /// <summary>
    /// Number of validation errors currently reported by the IP group boxes; OK is enabled only
    /// while it is zero.
    /// </summary>
    private int iIPDataErrors;

    /// <summary>
    /// Resources from the latest successful list reply, looked up by unique id when a
    /// check_resource_status reply arrives.
    /// </summary>
    private readonly List<WebSocketResource> _clientResources = new List<WebSocketResource>();   

    #endregion//Private Data Members

    #region Constructor
    public IPAddress(ProjectModel p)
    {
      projectModel = p;
      viewModel = new IPAddressVM();
      // The view model works on a copy of the IP, so only ok_Click changes the project's stored
      // address.
      viewModel.IP = projectModel.PcbModel.ConnectionData.IP;

      DataContext = viewModel;

      InitializeComponent();
      Loaded += IPAddress_Loaded;
      var filters = new IPTextBoxFilters(textBoxIPA, textBoxIPB, textBoxIPC, textBoxIPD);
    }

    private void IPAddress_Loaded(object sender, RoutedEventArgs e)
    {
      panelIP.Visibility = Visibility.Visible;

      label.Text = IPAddress_Res.label + projectModel.PcbModel.ConnectionData.Name;
      Title = IPAddress_Res.title;
    }

    #endregion//Constructor

    #region Event Handlers

    private void RibbonWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
    }

    private void RibbonWindow_StateChanged(object sender, EventArgs e)
    {
      // Minimizing this dialog also minimizes the owner window.
      if (WindowState == WindowState.Minimized) Owner.WindowState = WindowState.Minimized;
    }

    #endregion

    private void ok_Click(object sender, RoutedEventArgs e)
    {
      projectModel.PcbModel.ConnectionData.IP = viewModel.IP;
      DialogResult = true;
      Close();
    }

    private void cancel_Click(object sender, RoutedEventArgs e)
    {
      DialogResult = false;
      Close();
    }

    private void textBoxIP_TextChanged(object sender, TextChangedEventArgs e)
    {
      IPChanged(sender);
    }

    private void anyTextBox_GotFocus(object sender, RoutedEventArgs e)
    {
      IPChanged(sender);
    }

    /// <summary>
    /// Adjusts one group box after each edit. With "123" and the caret at 1, typing 9 gives "1923"
    /// with the caret at 2; the character after the caret is removed, giving "193", and the caret
    /// is put back at 2. Each assignment to edit.Text raises TextChanged again, so this method also
    /// runs for the shortened text.
    /// </summary>
    private void IPChanged(object sender)
    {
      if (sender is TextBox)
      {
        var edit = (TextBox)sender;

        // remove leading "." 
        int leadingSeparators = edit.Text.IndexOf(".");
        // A dot typed as the first character is simply dropped, and the overwrite and focus steps
        // are skipped for this change.
        if (leadingSeparators == 0)
        {
          edit.Text = edit.Text.Remove(leadingSeparators, 1);
          edit.CaretIndex = 0; // start of text
        }
        else
        {
          // overwrite the character after the caret
          int carretPos;
          // With the caret at 0 or past the third position, nothing is overwritten.
          if (edit.CaretIndex > 0 && edit.CaretIndex < 4)
          {
            carretPos = edit.CaretIndex;
            if (edit.Text.Length > carretPos)
            {
              edit.Text = edit.Text.Remove(carretPos, 1);
            }
            edit.CaretIndex = carretPos;
          }
          // focus the next group when there are three characters or "." was typed
          if (edit.CaretIndex == 3 || edit.Text.IndexOf(".") > 0)
          {
            {
              // The dot is still in the text at this point, which is why the jump test runs before
              // the dot is stripped below; textBoxIPD has no following group, so its text is only
              // trimmed.
              if (edit == textBoxIPA)
              {
                edit.CaretIndex = 0;
                textBoxIPB.Focus();
                textBoxIPB.CaretIndex = 0;
              }
              if (edit == textBoxIPB)
              {
                edit.CaretIndex = 0;
                textBoxIPC.Focus();
                textBoxIPC.CaretIndex = 0;
              }
              if (edit == textBoxIPC)
              {
                edit.CaretIndex = 0;
                textBoxIPD.Focus();
                textBoxIPD.CaretIndex = 0;
              }
            }
          }
          // delete last char if text lenght is 4; happens when  cursor is set in the middle of
          // word e.g 123 and add one; 123 becomes 1234
          if (edit.Text.Length == 4) edit.Text = edit.Text.Remove(edit.Text.Length - 1);

          // if user typed "." remove it and what follows
          leadingSeparators = edit.Text.IndexOf(".");
          if (leadingSeparators > 0) edit.Text = edit.Text.Remove(leadingSeparators);
        }
      }
    }

    // handle ValidationError propagated  from children controls
    private void dockPanelIPValues_Error(object sender, ValidationErrorEventArgs e)
    {
      // Each Added raises the count and each Removed lowers it, so OK becomes enabled again only
      // after every reported error has been cleared.
      if (e.Action == ValidationErrorEventAction.Added) iIPDataErrors++;
      if (e.Action == ValidationErrorEventAction.Removed) iIPDataErrors--;
      ok.IsEnabled = iIPDataErrors == 0;
    }

    private void search_Click(object sender, RoutedEventArgs e)
    {
      // Setting DialogResult closes the modal window; the typed IP is not stored, and only the
      // project status changes to search.
      DialogResult = true;
      projectModel.Status = ProjectModel.EStatus.search;
    }

    #region Websockeet Connection

    private void CloudConnect_Click(object sender, RoutedEventArgs e)
    {
      StartCloudConnection();
    }   

    private WebSocket _tempWebSocket;
    /// <summary>
    /// Signalled when the socket opens and after each check_resource_status reply has updated a
    /// resource.
    /// </summary>
    private readonly AutoResetEvent _statusLock = new AutoResetEvent(false);
  
    
    /// <summary>
    /// Dispatcher of the thread that started the connection; socket callbacks post UI work through
    /// it.
    /// </summary>
    private Dispatcher _wsDispatcher;
    private WebSocketResource _myServer;

    void StartCloudConnection()
    {
      try
      {
        // Captured before Open so that callbacks for this connection post to the current UI
        // dispatcher.
        _wsDispatcher = Dispatcher.CurrentDispatcher;
        // Reused across clicks, so the handlers below are attached once, when the socket is
        // created.
        if (_tempWebSocket == null)
        {
          _tempWebSocket = new WebSocket("wss://cloud-service.example/webapp-interface/", "", null, null, "", "", WebSocketVersion.None, null, SslProtocols.None);
          _tempWebSocket.MessageReceived += TempWebSocketOnOnMessage;
          _tempWebSocket.Closed += TempWebSocketOnOnClose;
          _tempWebSocket.Error += TempWebSocketOnOnError;
          _tempWebSocket.Opened += TempWebSocketOnOpened;
        }
        // Sets TLS 1.2 process-wide for ServicePointManager and for this socket's SSL stream,
        // replacing the SslProtocols.None passed to the constructor.
        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        _tempWebSocket.Security.EnabledSslProtocols = System.Security.Authentication.SslProtocols.Tls12;
        _tempWebSocket.Open();
      }
      catch (Exception e)
      {
        // A failure to create or open the socket is only written to debug output, and the socket
        // is closed.
        Debug.WriteLine(e);
        _tempWebSocket?.Close();
      }
    }

    private void TempWebSocketOnOpened(object sender, EventArgs e)
    {
      _statusLock.Set();
    }

    private void TempWebSocketOnOnError(object sender, ErrorEventArgs errorEventArgs)
    {
      Debug.WriteLine($"WS disconnected: {errorEventArgs.Exception}");
    }

    private void TempWebSocketOnOnClose(object sender, EventArgs eventArgs)
    {
      Debug.WriteLine("WS disconnected");
    }

    private void TempWebSocketOnOnMessage(object sender, MessageReceivedEventArgs e)
    {
      try
      {

        var dataAsJson = (WebSocketMessage)JsonConvert.DeserializeObject(e.Message, (typeof(WebSocketMessage)));
        Debug.WriteLine(e.Message);
        Debug.WriteLine($"dataAsJson==null? {dataAsJson == null}");
        // A message that deserializes to null, such as the JSON literal null, is ignored.
        if (dataAsJson == null) return;

        // Only a successful resource list is handled; it is posted to the UI thread because it
        // opens dialogs. A refused resource request is not sent again.
        if (dataAsJson.action_name.Equals("get_client_resources") && dataAsJson.status.Equals("ok"))
          _wsDispatcher.BeginInvoke((Action)(() => RunProjectFromWs(e.Message)));
        else if (dataAsJson.action_name.Equals("check_resource_status"))
        {
          // The reply is read again as a flat string map. Single throws if the unique_id matches
          // no resource or more than one; in that case the exception is logged below and
          // _statusLock is not set.
          var dataDict = (Dictionary<string, string>)JsonConvert.DeserializeObject(e.Message,
            typeof(Dictionary<string, string>));
          var resource = _clientResources.Single(p => p.UniqueId == dataDict["unique_id"]);
          // Any status value other than "online" marks the resource offline.
          resource.Online = dataDict["resource_session_status"] == "online";
          _statusLock.Set();
        }
        else if (!dataAsJson.action_name.Equals("get_client_resources"))
          _wsDispatcher.BeginInvoke((Action)(SendWsMessage));
      }
      catch (Exception exception)
      {
        // Malformed JSON, a missing key or a failed lookup is logged, and the message is dropped.
        Debug.WriteLine(exception);
      }
    }

    /// <summary>
    /// The reply is a flat map with indexed keys. For example, unique_id_0 and unique_id_1 give a
    /// count of 2, so avatar_id_0 through resource_type_1 are read. Every index from 0 to count-1
    /// must have all four keys, or the dictionary lookup throws.
    /// </summary>
    private void RunProjectFromWs(string message)
    {
      var data = (Dictionary<string, string>)JsonConvert.DeserializeObject(message, typeof(Dictionary<string, string>));
      var amound = data.Count(p => p.Key.StartsWith("unique_id_"));
      // Cleared so that a repeated connection does not keep resources from an earlier list.
      _clientResources.Clear();

      for (var i = 0; i < amound; i++)
      {
        var resource = new WebSocketResource()
        {
          Id = i,
          AvatarId = data[$"avatar_id_{i}"],
          FriendlyName = data[$"friendly_name_{i}"],
          ResourceType = data[$"resource_type_{i}"],
          UniqueId = data[$"unique_id_{i}"],
          Online = true
        };
        _clientResources.Add(resource);
      }

      // Closed before the modal selection dialog opens; the same instance is reopened by
      // StartCloudConnection on the next connect.
      _tempWebSocket.Close();

      // Blocks until the selection window is closed; the chosen item becomes _myServer. With
      // nothing chosen the dialog stays open.
      SelectResource(_clientResources);
      if (_myServer == null) return;

      // Replaces the whole connection object, so other values on the previous one are not copied.
      // This happens before the password prompt, so the cloud data remains even if that prompt is
      // cancelled.
      projectModel.PcbModel.ConnectionData = new PcbConnectionData()
      {
        IP = "wss://cloud-service.example/webapp-interface/",
        Email = cloudEmailTextBox.Text,
        ServerUID = _myServer.UniqueId
      };

      var passwordDialog = new Password(projectModel)
      {
        Owner = this
      };
      // A cancelled password dialog leaves this dialog open.
      if (passwordDialog.ShowDialog() != true) return;
      DialogResult = true;
      Close();
    }

    private void SelectResource(List<WebSocketResource> clientResources)
    {
      var window = new SelectCloudResourceWindow(clientResources)
      {
        Owner = this
      };
      window.ShowDialog();
      // SelectedItem is null when nothing was chosen, and the cast keeps the null.
      _myServer = (WebSocketResource)window.LvServers.SelectedItem;
    }

    private void SendWsMessage()
    {
      Debug.WriteLine("Sending data get_client_resources");
      // Runs on the UI thread, so this pause blocks the window for half a second before the
      // request is sent.
      Thread.Sleep(TimeSpan.FromSeconds(0.5));
      _tempWebSocket.Send($"{{\"action_name\":\"get_client_resources\",\"email\":{JsonConvert.ToString(cloudEmailTextBox.Text)}}}");
      Debug.WriteLine($"{{\"action_name\":\"get_client_resources\",\"email\":{JsonConvert.ToString(cloudEmailTextBox.Text)}}}");
      Debug.WriteLine("Sent get_client_resources");
    }

    #endregion

    private void CloudEmailTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
    {
      // Any text containing an @ enables the connect button.
      CloudConnectButton.IsEnabled = cloudEmailTextBox.Text.Contains("@");
    }

    private void CloudEmailTextBox_OnKeyUp(object sender, KeyEventArgs e)
    {
      if (e.Key != Key.Return) return;
      // Enter follows the same path as the button, but only while the button is enabled.
      if (!CloudConnectButton.IsEnabled) return;
      StartCloudConnection();
    }
  }
}
