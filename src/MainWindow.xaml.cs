using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using NLog;
using System.Media;
using System.Windows.Forms; 

namespace Head
{
  /// <summary>
  /// Interaction logic for MainWindow.xaml
  /// </summary>
  public partial class MainWindow : Window
  {
    /// <summary>
    /// Special offset indicating that we're to extract from beginning of file.
    /// </summary>
    public const long START_FILE = 0L;

    /// <summary>
    /// Special offset indicating that we're to extract from end of file.
    /// </summary>
    public const long END_FILE = -1L;

    /// <summary>
    /// Handle for logger class
    /// </summary>
    private static Logger mLogger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Constructor.
    /// </summary>
    public MainWindow()
    {
      InitializeComponent();
      mLogger.Info("MainWindow: start");
      resultLabel.Content = "";
    }

    /// <summary>
    /// Called when user clicks browse button to select a file and
    /// let us know its name/path.
    /// </summary>
    /// <param name="sender">standard C# value</param>
    /// <param name="e">standard C# value</param>
    private void FileButton_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        mLogger.Info("FileButton_Click: start");
        //Open up file dialog box starting in current working directory...
        OpenFileDialog OpenFileDialog = new OpenFileDialog();
        OpenFileDialog.InitialDirectory = Directory.GetCurrentDirectory();
        OpenFileDialog.Filter = "txt files (*.txt)|*.txt|log files (*.log)|*.log|All files (*.*)|*.*";
        // Index 3 is one-based, picking the "All files" entry.
        OpenFileDialog.FilterIndex = 3;
        // Puts the working directory back after the dialog, so a later browse opens in the same
        // starting folder.
        OpenFileDialog.RestoreDirectory = true;
        //Make sure user hit OK (checking if user cancelled or closed)...
        if (OpenFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
        {
          mLogger.Info("FileButton_Click: user selected file '" + OpenFileDialog.FileName + "'");
          fileBox.Text = OpenFileDialog.FileName;
        }
      }
      catch (Exception ex)
      {
        mLogger.Error("browseButton_Click: Got ex: " + ex.ToString());
        ShowError("browseButton_Click got exception '" + ex.ToString() + "'");
      }
    }

    /// <summary>
    /// Called when user presses Head button
    /// </summary>
    /// <param name="sender">standard C# value</param>
    /// <param name="e">standard C# value</param>
    private void headButton_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        mLogger.Info("headButton_Click: start");
        // Only emptiness is checked here; a missing file fails later when its size is read.
        if (fileBox.Text.Length < 1)
        {
          ShowError("No file name given");
          return;
        }
        int QtyBytes = ByteCountToInt();
        if (QtyBytes < 0)
        {
          ShowError("Invalid number of bytes");
          return;
        }
        mLogger.Info("headButton_Click:2: byteCount=" + QtyBytes);
        //Tell user we're doing stuff...
        UpdateStatus("Extracting first " + QtyBytes + " bytes");
        // START_FILE (0) makes ReadFileSection skip seeking, so reading begins at byte 0.
        ExtractBytes(fileBox.Text, MainWindow.START_FILE, QtyBytes);
      }
      catch (Exception ex)
      {
        mLogger.Error("headButton_Click: Got ex: " + ex.ToString());
        ShowError("Got exception: " + ex.ToString());
      }
    }

    /// <summary>
    /// Called when user presses Offset button
    /// </summary>
    /// <param name="sender">standard C# value</param>
    /// <param name="e">standard C# value</param>
    private void offsetButton_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        mLogger.Info("offsetButton_Click: start");
        if (fileBox.Text.Length < 1)
        {
          ShowError("No file name given");
          return;
        }
        int QtyBytes = ByteCountToInt();
        if (QtyBytes < 0)
        {
          ShowError("Invalid number of bytes");
          return;
        }
        // Checked after the byte count so that a bad count is reported first.
        long Offset = OffsetToLong();
        if (Offset < 0L)
        {
          ShowError("Invalid file offset");
          return;
        }
        mLogger.Info("offsetButton_Click:2: offset=" + Offset + ", byteCount=" + QtyBytes);
        //Tell user we're doing stuff...
        UpdateStatus("Extracting " + QtyBytes + " bytes at offset " + Offset);
        ExtractBytes(fileBox.Text, Offset, QtyBytes);
      }
      catch (Exception ex)
      {
        mLogger.Error("offsetButton_Click: Got ex: " + ex.ToString());
        ShowError("Got exception: " + ex.ToString());
      }
    }

    /// <summary>
    /// Called when user presses Tail button
    /// </summary>
    /// <param name="sender">standard C# value</param>
    /// <param name="e">standard C# value</param>
    private void tailButton_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        mLogger.Info("tailButton_Click: start");
        if (fileBox.Text.Length < 1)
        {
          ShowError("No file name given");
          return;
        }
        int QtyBytes = ByteCountToInt();
        if (QtyBytes < 0)
        {
          ShowError("Invalid number of bytes");
          return;
        }
        mLogger.Info("tailButton_Click:2: byteCount=" + QtyBytes);
        //Tell user we're doing stuff...
        UpdateStatus("Extracting last " + QtyBytes + " bytes");
        // END_FILE (-1) makes ReadFileSection seek back aAmt bytes from the end.
        ExtractBytes(fileBox.Text, MainWindow.END_FILE, QtyBytes);
      }
      catch (Exception ex)
      {
        mLogger.Error("tailButton_Click: Got ex: " + ex.ToString());
        ShowError("Got exception: " + ex.ToString());
      }
    }

    /// <summary>
    ///Attempts to convert byte count to int; logs error if fails and
    ///returns -1
    /// </summary>
    /// <returns>parsed value or -1 if invalid</returns>
    public int ByteCountToInt()
    {
      try
      {
        int Result = System.Convert.ToInt32(byteReadBox.Text);
        // Convert.ToInt32 returns 0 for a null string, and zero or negative counts are refused, so
        // callers only ever see -1 or a value of 1 or more.
        if (Result < 1)
          return -1;
        return Result;
      }
      catch (Exception)
      {
        mLogger.Error("ByteCountToInt: Got invalid bytes='" + byteReadBox.Text + "'");
        return -1;
      }
    }

    /// <summary>
    ///Attempts to convert offset to long; logs error if fails and
    ///returns -1
    /// </summary>
    /// <returns>parsed value or -1 if invalid</returns>
    public long OffsetToLong()
    {
      try
      {
        long Result = System.Convert.ToInt64(offsetBox.Text);
        // Zero is rejected as well, so an offset request always starts at byte 1 or later; offset
        // 0 is reached through the Head button.
        if (Result < 1L)
          return -1L;
        return Result;
      }
      catch (Exception)
      {
        mLogger.Error("OffsetToLong: Got invalid offset='" + offsetBox.Text + "'");
        return -1L;
      }
    }


    /// <summary>
    /// This method does all the work by calling several other methods.  Its
    /// parameters are the path/name of the file to work on, the starting
    /// offset in the file (byte count), and the
    /// number of bytes to extract (output file size).
    /// </summary>
    /// <param name="aFileName">name/path of file in question</param>
    /// <param name="aOffset">starting offset of extracted data</param>
    /// <param name="aAmt">number of bytes to extract (size of output file)</param>
    private void ExtractBytes(string aFileName, long aOffset, int aAmt)
    {
      long FileSize;
      int SizeExtracted = 0;
      byte[] DataBytes = null;
      string OutputName = "error";
      try
      {
        mLogger.Info("ExtractBytes:1: aFileName='" + aFileName
          + "', aOffset=" + aOffset + ", aAmt=" + aAmt);
        //Get size of file (also confirms file exists)...
        FileSize = GetFileSize(aFileName);
        // An empty file also lands here, since zero is treated like a failed lookup.
        if (FileSize < 1L)
        {
          mLogger.Error("ExtractBytes: GetFileSize(" + aFileName + ") failed");
          UpdateStatus("Unable to determine file size.");
          SystemSounds.Beep.Play();
          return;
        }
        //Make sure we don't over-run end of the file...
        if (FileSize < aAmt)
          SizeExtracted = Convert.ToInt32(FileSize);
        else
          SizeExtracted = aAmt;
        // Shifts an offset that would run past the end back so the slice still holds SizeExtracted
        // bytes. For example, size 1000, offset 900 and 200 bytes gives offset 800. END_FILE (-1)
        // plus any count up to the file size never exceeds it, so tail requests pass through
        // unchanged.
        if (aOffset+SizeExtracted > FileSize)
          aOffset = FileSize - SizeExtracted;
        //Now read that section of the file...
        bool Success = ReadFileSection(out DataBytes, aFileName, aOffset,
          SizeExtracted);
        if (!Success)
        {
          UpdateStatus("Unable to read file '" + aFileName + "'.");
          SystemSounds.Beep.Play();
          return;
        }
        //It worked so construct a new output file name, and write data to it...
        string FilePath = Path.GetDirectoryName(aFileName);
        string FileName = Path.GetFileName(aFileName);
        // The prefix follows the final offset, so an offset request clamped back to 0 is named as
        // a head file. Only END_FILE gives a tail name, and the offset clamp above never produces
        // -1.
        if (aOffset == MainWindow.START_FILE)
          OutputName = FilePath + "\\head" + SizeExtracted + "_" + FileName;
        else if (aOffset == MainWindow.END_FILE)
          OutputName = FilePath + "\\tail" + SizeExtracted + "_" + FileName;
        else
          OutputName = FilePath + "\\mid" + SizeExtracted + "_" + FileName;
        mLogger.Info("ExtractBytes: outputName='" + OutputName + "'");
        // FileMode.Create replaces any earlier output with the same prefix, size and name.
        Success = WriteFile(OutputName, DataBytes);
        if (!Success)
        {
          mLogger.Error("ExtractBytes:Close: Unable to write file '" + OutputName + "'");
          UpdateStatus("Unable to write file '" + OutputName + "'");
          return;
        }
        mLogger.Info("ExtractBytes: Successfully wrote file '" + OutputName + "'");
        UpdateStatus("Successfully wrote file '" + OutputName + "'");
      }
      catch (Exception ex)
      {
        mLogger.Error("ExtractBytes: Got ex: " + ex.ToString());
        UpdateStatus("Unable to read file.");
        SystemSounds.Beep.Play();
        return;
      }
    }

    /// <summary>
    /// Reads the specified section of the given file into the provided
    /// byte array, and then returns true.  If it fails, then it
    /// returns false.
    /// </summary>
    /// <param name="aBuffer">output: bytes extracted from file</param>
    /// <param name="aFileName">name of the file to extract data from</param>
    /// <param name="aOffset">offset (starting buye) for location to start copying</param>
    /// <param name="aAmt">qty bytes to extract (populated buffer)</param>
    public static bool ReadFileSection(out byte[] aBuffer,
      string aFileName, long aOffset, int aAmt)
    {
      FileStream fs = null;
      aBuffer = null;
      try
      {
        mLogger.Info("ReadFileSection:1: aFileName='" + aFileName
          + "', offset=" + aOffset + ", amt=" + aAmt);
        aBuffer = new byte[aAmt];
        fs = new FileStream(aFileName, FileMode.Open, FileAccess.Read);
        // Any negative offset, not just END_FILE, reads the last aAmt bytes. Zero leaves the
        // stream at the start, so head needs no seek.
        if (aOffset < MainWindow.START_FILE)
          fs.Seek(-aAmt, SeekOrigin.End);
        else if (aOffset > MainWindow.START_FILE)
          fs.Seek(aOffset, SeekOrigin.Begin);
        // Read may return fewer bytes than asked, so keep reading until the buffer is full; an end
        // of file before that is a failure, not zero bytes passed off as data.
        int BytesRead = 0;
        while (BytesRead < aBuffer.Length)
        {
          int Count = fs.Read(aBuffer, BytesRead, aBuffer.Length - BytesRead);
          if (Count < 1)
            throw new EndOfStreamException("File ended after " + BytesRead + " bytes");
          BytesRead += Count;
        }
        fs.Close();
        return true;
      }
      catch (Exception ex)
      {
        mLogger.Error("ReadFileSection: (" + aFileName + "," + aOffset + "," + aAmt
          + ") got ex: " + ex);
        if (fs != null)
          fs.Close();
        return false;
      }
    }

    /// <summary>
    /// This method determines the size of the input file and then returns it.
    /// </summary>
    /// <param name="aFileName">name/path of file to get size of</param>
    /// <returns>size of file</returns>
    public static long GetFileSize(string aFileName)
    {
      FileInfo FileInfo = null;
      try
      {
        FileInfo = new FileInfo(aFileName);
      }
      catch (Exception)
      {
        return -1L;
      }
      // FileInfo.Length throws for a missing file; that escapes this method and is caught by the
      // caller's handler, so -1 only comes from a bad path.
      return FileInfo.Length;
    }

    /// <summary>
    /// Writes the given file name to disk with the specified byte values.
    /// Returns true if successful or false if an error occurs.
    /// </summary>
    /// <param name="aOutputName">output file name (path)</param>
    /// <param name="aBuffer">bytes to write to file</param>
    /// <returns>true if successful, false if an error occurs</returns>
    public static bool WriteFile(string aOutputName, byte[] aBuffer)
    {
      FileStream fs = null;
      try
      {
        fs = new FileStream(aOutputName, FileMode.Create, FileAccess.Write);
        fs.Write(aBuffer, 0, aBuffer.Length);
        fs.Close();
        return true;
      }
      catch (Exception ex)
      {
        mLogger.Error("WriteFile: Unable to write file '" + aOutputName + "', ex: " + ex);
        if (fs != null)
          fs.Close();
        return false;
      }
    }

    /// <summary>
    /// Displays the specified message in a message box.
    /// </summary>
    /// <param name="aMessage">error message to display to user</param>
    private void ShowError(string aMessage)
    {
      System.Windows.MessageBox.Show(aMessage, "An Error Occurred", MessageBoxButton.OK,
        MessageBoxImage.Exclamation);
    }

    /// <summary>
    /// Updates the label at the bottom of the window.
    /// </summary>
    /// <param name="aMessage">message to display in Result label</param>
    private void UpdateStatus(string aMessage)
    {
      try
      {
        mLogger.Info("UpdateStatus:1: msg=" + aMessage);
        // Invoke runs the update on the label's UI thread; the click handlers call this on that
        // thread, so the text shows before the read starts.
        resultLabel.Dispatcher.Invoke(() => { resultLabel.Content = aMessage; });
      }
      catch (Exception ex)
      {
        mLogger.Error("UpdateStatus: got ex:" + ex.Message);
      }
    }
  }
}
