/*
 * Keeps one Virtual FlexPendant process per controller system id in a hashtable. StartVFP launches
 * the process with command-line options read from RobotStudio settings. If a process for that id
 * already exists, StartVFP brings its window to the front instead of starting a second one.
 * CloseVFP and CloseAllVFPs remove entries, and the Exited handler drops a process that ends on
 * its own.
 */
using System;
using System.Runtime.InteropServices;

using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;

namespace ValleTia.Controller
{
  /// <summary>
  /// Entries are keyed by system id string. StartVFP checks Contains before Add, so one id never
  /// gets two processes; Hashtable.Add would throw on a duplicate.
  /// </summary>
  public class VirtualFP
  {
    public VirtualFP()
    {
      m_VFPs = new System.Collections.Hashtable();
    }

    public void CloseAllVFPs()
    {
      // Asks each process to close its main window and releases the Process handles. The processes
      // may still be running when the table is cleared.
      foreach( System.Diagnostics.Process proc in m_VFPs.Values )
      {
        proc.CloseMainWindow();
        proc.Dispose();
      }
      m_VFPs.Clear();
   }
    
    public void CloseVFP( ABB.Robotics.RobotStudio.Stations.RsIrc5Controller ctrl, bool sync )
    {
      // This id must equal the string that StartVFP was given, or no entry is found and nothing is
      // closed.
      string strSystemGUID = StationVCManager.GetSystemIdFromController(ctrl);

      if( m_VFPs.Contains( strSystemGUID ) )
      {
        System.Diagnostics.Process proc = m_VFPs[strSystemGUID] as System.Diagnostics.Process;
        // The id is read before Dispose, because a disposed Process can no longer report it.
        int processId = proc.Id;
        proc.CloseMainWindow();
        proc.Dispose();

     
        //make sure this Process is closed before it is removed from the Hashlist
        if( sync==true )
        {
          int count=0;
          int maxCount = 10;
          while( count<maxCount )
          {
            System.Threading.Thread.Sleep(500);
            System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcesses();
            foreach( System.Diagnostics.Process p in processes )
            {
              if(p.Id == processId)
              {
                count++;
              }
            }
            m_VFPs.Remove(strSystemGUID);
            return;
          }
        }
        else
        {
          // Without sync the entry is dropped at once, whether or not the window has closed yet.
          m_VFPs.Remove(strSystemGUID);
        }
      }
    }

    public void StartVFP( string strSystemGUID )
    {
      if( m_VFPs.Contains( strSystemGUID ) )
      {
        System.Diagnostics.Process proc = m_VFPs[strSystemGUID] as System.Diagnostics.Process;

        // A process started less than five seconds ago is left alone. If it started at second 0,
        // the timeout is second 5, so a call at second 3 gives Compare > 0 and returns.
        System.DateTime timeout = proc.StartTime.AddSeconds(5);
        //make sure the VFP has started up, we cannot make this
        //call in response to the SETIME command.

        if(System.DateTime.Compare(timeout,System.DateTime.Now)>0)
        {
          return;
        }
        
        // Skipped while no main window exists yet. A minimized window is restored (ShowWindow
        // command 9) and nothing more is done; otherwise the window is brought to the foreground.
        if(proc.MainWindowHandle != IntPtr.Zero)
        {
          if (IsIconic(proc.MainWindowHandle.ToInt32()))
          {
            ShowWindow(proc.MainWindowHandle.ToInt32(), 9);
            return;
          }
          SetForegroundWindow(proc.MainWindowHandle.ToInt32());
        }
        return;
      }
      // We need to start the VFP
      try
      {
        // Arguments are the system id, then /panel, plus /notop or /noregion when the matching
        // option is false. A null or non-boolean option value makes the cast throw, which the
        // catch below reports.
        System.Text.StringBuilder builder = new System.Text.StringBuilder(strSystemGUID);
        builder.Append(" /panel");

        if (!(bool)ABB.Robotics.RobotStudio.Options.GetValue("RobotStudio", "VFP.AlwaysOnTop"))
			 {
          builder.Append(" /notop");
        }
        
        if(!(bool)ABB.Robotics.RobotStudio.Options.GetValue("RobotStudio", "VFP.EnableTransperancy"))
			 {
          builder.Append(" /noregion");
        }
        
		  string path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Virtual FlexPendant.exe");
        System.Diagnostics.Process proc = System.Diagnostics.Process.Start( path, builder.ToString() );
        // Exited fires only with EnableRaisingEvents set, and that event is how VGTPU_Exit learns
        // the process ended.
        proc.EnableRaisingEvents = true;
        proc.Exited += new System.EventHandler(VGTPU_Exit);
        m_VFPs.Add( strSystemGUID, proc );
      }
      catch( System.Exception e )
      {
        // On any failure the message is shown and nothing is added to the table.
        System.Windows.Forms.MessageBox.Show( ControllerResource.VGTPU_COULD_NOT_START + e.Message );
      }
    }

    private void VGTPU_Exit( object sender, System.EventArgs e )
    {
      // Matches the exiting Process object by reference. The break stops the enumeration right
      // after Remove, since continuing over the modified Hashtable would throw.
      foreach( string key in m_VFPs.Keys )
      {
        if( m_VFPs[key] == sender )
        {
          ((System.Diagnostics.Process)m_VFPs[key]).Dispose();
          m_VFPs.Remove( key );
          break;
        }
      }
    }

    [DllImport("User32.dll")]
    static extern bool SetForegroundWindow(int hWnd);
    [DllImport("User32.dll")]
    static extern bool ShowWindow(int hWnd, int nCmdShow);
    [DllImport("User32.dll")]
    static extern bool IsIconic(int hWnd);
    
    private System.Collections.Hashtable m_VFPs;
  }
}
