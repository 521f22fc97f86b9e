namespace FtpCtrl.Internal
{
  /// <summary>
  /// Pattern texts for server replies and listings, kept as constants so callers choose the regex
  /// options.
  /// </summary>
  internal static class RegEx
  {
    #region Groups

    /// <summary>
    /// Internal regular expressions groups to parse data and reply code
    /// </summary>
    public static class Group
    {
      /// <summary>
      /// Code of three to five digits followed by a space for a final line or a dash for a
      /// continued multi-line reply.
      /// </summary>
      public const string SCODE = "^(?<SCODE>[0-9]{3,5})(?<TYPE>(\\s{1}|-))";

      /// <summary>
      /// Port is the number after the third bar, e.g. "(|||20000|)" gives port 20000.
      /// </summary>
      public const string EPSV = "^229.*?(.*?\\|){3}(?<P1>[0-9]{1,5})\\|.*$";

      /// <summary>
      /// AF is the address family, HAL the address length (four to eight fields), PAL the port
      /// length (one or two fields).
      /// </summary>
      public const string LPSV = "^228.*?(?<AF>[0-9]{1,2}),(?<HAL>[0-9]{1}),(?<H1>[a-f0-9]{0,4}),(?<H2>[a-f0-9]{0,4}),(?<H3>[a-f0-9]{0,4}),(?<H4>[a-f0-9]{0,4})(,(?<H5>[a-f0-9]{0,4}))?(,(?<H6>[a-f0-9]{0,4}))?(,(?<H7>[a-f0-9]{0,4}))?(,(?<H8>[a-f0-9]{0,4}))?,(?<PAL>[0-9]{1}),(?<P1>[0-9]{1,5})(,(?<P2>[0-9]{1,5}))?.*$";

      /// <summary>
      /// Port is P1 * 256 + P2, e.g. "(212,44,5,254,28,5)" gives 28 * 256 + 5 = 7173.
      /// </summary>
      public const string PASV = "^227.*?(?<H1>[0-9]{1,3}),(?<H2>[0-9]{1,3}),(?<H3>[0-9]{1,3}),(?<H4>[0-9]{1,3}),(?<P1>[0-9]{1,5}),(?<P2>[0-9]{1,5}).*$";

      /// <summary>
      /// Same 227 code as PASV; only the text in brackets, up to 32 characters, is captured as ID.
      /// </summary>
      public const string SPSV = "^227.*?\\((?<ID>.{1,32})\\)$";

      //LIST Directory:  drwxr-xr-x    1 ftp          ftp              0 Mar 20  2020 Directory
      //LIST File:       -rwxr-xr-x    1 ftp          ftp             37 Mar 19  2020 file.txt
      //LIST Symlink:    lrwxr-xr-x    1 ftp          ftp              0 Mar 20  2020 Directory -> Directory2
      //LIST (AIX) Directory:  drwxr-xr-x   12 ----         -------       4096 Oct  31 19:30 abc/
      //LIST (AIX) Symlink:    lrwxrwxrwx    1 ----         -------          6 Oct  31 19:31 link -> / abc
      //LIST Symlink-r:  lrw-r--r--    1 ftp      wheel       9991 Aug 18 13:31 test_2_link_url -> resource/test_2_url_en.txt
      //LIST Symlink-rS: -rw-r--r--    1 ftp      wheel       9991 Aug 18 13:31 test_2_link_url -> resource/test_2_url_en.txt

      //LIST Symlink-dr: lrw-r--r--    1 ftp      wheel       9999 Aug 18 13:31 test_2_link_dir -> test
      //LIST Symlink-drS: lrwxr-xr-x    1 ftp      wheel       5999 Aug 18 13:37 test_2_link -> test_2

      //LIST [R] Symlink-fr:  l---------   1 root     other          10 May 20  2022 test.file -> test/file0 -> test/file1 -> test/file2 -> test/file3 -> /temp/test_ftp_links/test/file4

      //POSIX Style
      //-rw-------  1 ftp group 2023616 Mar 10 11:04 test_2.txt

      //USS Style
      //-rw-r--r--  1 IBMUSER ftp 3494 Mar 12 10:51 ftps

      //The following styles are present on public ftp servers:
      //dr-xr-xr-x  2 root bin  512 Oct 24  2003 msgs
      //dr-xr-xr-x  6 root bin 2560 Sep 21  2004 pub
      //-rw-r--r--  1 root root 3138 Oct 25  2005 README1st
      //-rw-r--r--  1 root root 3138 Oct 25  2005 README1st
      //lrw-rw-rw-  1 500    500       124 May 22  2004 RedHat -> pub/Linux/Mandrake/Mandrake
      //drwxrwxrwx 41 ftp    ftp4096    Aug 22  2007 pub

      //Symlink (IBM):   lrwxrwxrwx 1 04561112 d783 69 Mar 28 20:11:00 2018 imaslk -> itn/d783/i345710/mas00mst.s010
      //Symlink (VM):    lrwxrwxrwx    1 04175184 d783         0 Mar 25  2018 mlnk -> BINDER APTDEMO2
      //File (IBM):      -rwxr-xr-x 1 400347 d185 5460549 Mar 28 20:11:01 2018 remdlh1.jar
      //File (UNX):      -rwxr-xr-x  1 500 500 177 Apr 15  2008 fdwvoice.sh
      //Directory (VMS): drwxr-xr-x    1 FTPADMIN ftp              512 Apr 26 2004 31-DEZ-2017_10-21 [1306193143.DEPLOYMENT]
      //Directory (IBM): drwxr-xr-x    3 400001 he5   128513 Mar 24 22:48:25 2017 test

      //(INODE)(TYPE)(PERM)(REF|INCLUDES)(OWNER)(GROUP)(ID)?(FILE_SIZE)(DATE)(TIME)(NAME)
      //(INODE)(TYPE)(PERM)(INCLUDES)(OWNER)(GROUP)(ID)?(FILE_SIZE)(DATE)(TIME)(SECONDS)?(NAME)
      public const string LIST = "^\\s{0,}((?<INODE>[0-9]{1,})\\s{1,})?(?<TYPE>(-|b|c|d|l|s|p){1})(?<PERM>((-|r|s|t|w|x){9}|[0-9]{4}))(\\s{1,}(?<INCLUDES>[0-9]{1,}))?\\s{1,}(?<OWNER>.*?)\\s{1,}(?<GROUP>.*?)(\\s{1,}(?<ID>[0-9]{1,},))?\\s{1,}(?<SIZE>[0-9]{1,})?\\s{1,}(?<DATE>.*?)\\s{1,}(?<TIME>[0-9:\\.]{4,13})\\s{1,}(\\e\\[([0-9]{1,};)?[0-9]{1,}m)?(?<NAME>.*?)(\\e\\[([0-9]{1,};)?[0-9]{1,}m)?(\\s{1,}->\\s{1,}(\\e\\[([0-9]{1,};)?[0-9]{1,}m)?(?<SYMLINK>.*?)(\\e\\[([0-9]{1,};)?[0-9]{1,}m)?)?(?<SUBTYPE>(\\*|\\/){1})?$";

      //MDTM Simple: 213 20200401222222
      //MDTM New:    213-20200401222222.000
      public const string MDTM_date = "^.*?(?<DATETIME>[0-9]{14}).*?$";

      //MLSx Date:   20200401222222.000
      public const string MLSx_date = "^(?<YEAR>[0-9]{4})(?<MONTH>[0-9]{2})(?<DAY>[0-9]{2})(?<HOUR>[0-9]{2})(?<MIN>[0-9]{2})(?<SEC>[0-9]{2})(\\.(?<MSEC>[0-9]{1,3}))?$";
    }

    #endregion Groups

    #region Matches

    /// <summary>
    /// Test patterns without groups; use them to select a line before parsing with the matching
    /// group pattern.
    /// </summary>
    public static class Match
    {
      /// <summary>
      /// EPSV:   229 Extended Passive Mode Entered (|||20000|)
      /// </summary>
      public const string EPSV = "^229.*?(.*?\\|){3}[0-9]{1,5}\\|.*$";

      /// <summary>
      /// LPSV - LONG passive mode: 228 Entering Long Passive Mode (6,1,0,0,0,0,7,216,7,216,34,202,0,0)
      /// </summary>
      public const string LPSV = "^228.*?[0-9]{1,2},[0-9]{1}(,[a-f0-9]{0,4}){4,8},[0-9]{1}(,[0-9]{1,5}){1,2}.*$";

      /// <summary>
      /// PASV:   227 Entering Passive Mode (212,44,5,254,28,05)
      /// </summary>
      public const string PASV = "^227.*?[0-9]{1,3}(,[0-9]{1,3}){3}(,[0-9]{1,5}){2}.*$";

      /// <summary>
      /// SPSV:   227 Extended Passive Mode OK (h1N8)
      /// </summary>
      public const string SPSV = "^227.*?\\(.{1,32}\\)$";
      //227 Some text (*****)

      /// <summary>
      /// LIST Directory
      /// </summary>
      public const string LIST_directory = "^(\\s{0,}[0-9]{1,}\\s{1,})?(d|l){1}(-|r|s|t|w|x){9}.*";

      /// <summary>
      /// LIST File-Symlink
      /// </summary>
      public const string LIST_file = "^(\\s{0,}[0-9]{1,}\\s{1,})?(-|b|c|l|s|p){1}(-|r|s|t|w|x){9}.*";

      /// <summary>
      /// LIST Directory-File-Symlink
      /// </summary>
      public const string LIST_item = "^(\\s{0,}[0-9]{1,}\\s{1,})?(-|b|c|d|l|s|p){1}(-|r|s|t|w|x){9}.*";
    }

    #endregion Matches

    #region MatchGroups

    /// <summary>
    /// Symlink types match both patterns; SYMLINK holds the link target.
    /// </summary>
    public static class MatchGroup
    {
      /// <summary>
      /// MLSx Directory: Opts string not only end with ";". Options can be empty.
      /// </summary>
      public const string MLSx_directory = "^\\s{0,}.*type=((c|p)?dir|OS.unix=(s|h)link:(?<SYMLINK>.*?));.*";

      /// <summary>
      /// List + detail: Opts end with ";". Options can't be empty. (File/Symlink)
      /// </summary>
      public const string MLSx_file = "^\\s{0,}.*type=(file|OS.unix=(s|h)link:(?<SYMLINK>.*?));.*";
    }

    #endregion MatchGroups

    #region Replaces

    public static class Replace
    {
      /// <summary>
      /// Find host in string
      /// </summary>
      public const string HOST_s = "^((http|ftp)(s)?\\:\\/\\/|\\\\\\\\)?(?<HOST>(([0-9]{1,3}\\.){3}[0-9]{1,3}|([a-f0-9]{0,4}\\:){4,7}[a-f0-9]{0,4}|(www([0-9]{1,})?\\.)?[\\w_-]{1,255}(\\.[\\w_-]{1,255}){1,}))(\\/.*?)?$";

      /// <summary>
      /// Replace host - $1 = "HOST"
      /// </summary>
      public const string HOST_r = "${HOST}";
    }

    #endregion Replaces
  }
}
