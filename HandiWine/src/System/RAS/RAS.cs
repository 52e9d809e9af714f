/*
 * Opens, watches and closes dial-up connections through the Windows RAS calls, and treats one
 * entry name, s80211b, as a wireless card that card-detect calls switch on and off instead of
 * dialing. The constructor records the host's IP addresses, and after a successful Open with a
 * timeout, WaitForIPAddress polls until an address outside that record appears. pRasConn holds the
 * dial handle between Open, Status and Close, sEntryName remembers the active entry, and
 * iLastError keeps the latest native result for LastError. Each native call gets an AllocHLocal
 * block from a Marshal helper, released by the caller or the matching UnMarshal helper.
 */
using System;
using FENMERO;

namespace System.RAS {


    /// <summary>
    /// Summary description for RAS.
    /// </summary>
    public class RAS
    {
        /// <summary>
        /// Entry name that selects the card-detect path in Open, Status and Close; EnumEntries also
        /// lists it first when that control is present.
        /// </summary>
        private const string s80211b = "802.11b Network";
        /// <summary>
        /// Handle filled in by RasDial. IntPtr.Zero means there is no dialed connection, which
        /// Status and Close test.
        /// </summary>
        private IntPtr pRasConn ;
        /// <summary>
        /// Set by Open, Status, EnumEntries and WaitForIPAddress; the constructor starts it at 0.
        /// </summary>
        private int iLastError;
        private string sEntryName;
        /// <summary>
        /// Host addresses taken once when the object is built. WaitForIPAddress treats any address
        /// not in this set as the sign of a new link, and later Opens on the same object compare
        /// against this same snapshot.
        /// </summary>
        private System.Net.IPAddress[] oIPAddress = null;

    public RAS()
    {
        pRasConn = IntPtr.Zero;
        iLastError = 0;
        sEntryName = "";
        // Runs a DNS lookup of the local host name at construction, giving the address checks
        // their baseline.
        oIPAddress = System.Net.Dns.Resolve( System.Net.Dns.GetHostName() ).AddressList;
    }
    #region RASCONNSTATE enum
    /// <summary>
    /// Raw status integers read from the native status block are cast straight to this type, so
    /// each member must keep the integer the native call writes. Unlisted integers still cast, and
    /// StatusMessage shows them as "".
    /// </summary>
    public enum RASCONNSTATE : int
    {
        RASCS_OpenPort = 0, 
        RASCS_PortOpened = 1, 
        RASCS_ConnectDevice = 2, 
        RASCS_DeviceConnected = 3, 
        RASCS_AllDevicesConnected = 4, 
        RASCS_Authenticate = 5, 
        RASCS_AuthNotify = 6, 
        RASCS_AuthRetry = 7, 
        RASCS_AuthCallback = 8, 
        RASCS_AuthChangePassword = 9,
        RASCS_AuthProject = 10, 
        RASCS_AuthLinkSpeed = 11,
        RASCS_AuthAck = 12, 
        RASCS_ReAuthenticate = 13,
        RASCS_Authenticated = 14,		
        RASCS_PrepareForCallback = 15,
        RASCS_WaitForModemReset = 16,
        RASCS_WaitForCallback = 17,
        RASCS_Projected = 18,		
        RASCS_Interactive = 4096,
        RASCS_RetryAuthentication = 4097,
        RASCS_CallbackSetByCaller = 4098,
        RASCS_PasswordExpired = 4099,
        RASCS_Connected = 8192,
        RASCS_Disconnected = 8193
    }
    #endregion
    #region public RASCONNSTATE Status()
    /// <summary>
    /// With a dial handle, this asks the native status call and returns its state; if that call
    /// fails, the result stays Disconnected and iLastError holds the code. Without a handle, the
    /// wireless entry counts as Connected when the card is detected, and every other case is
    /// Disconnected.
    /// </summary>
    public RASCONNSTATE Status()
    {
        RASCONNSTATE rasstatus=RASCONNSTATE.RASCS_Disconnected;

        if ( pRasConn != IntPtr.Zero )
        {
            // The status block is freed on both branches: by
            // UnMarshalRasGetConnectStatusParameters after a good read, or directly below after a
            // failure.
            IntPtr pStats = MarshalRasGetConnectStatusParameters();
            iLastError = WinAPI.RasGetConnectStatus( pRasConn , pStats);
            if(iLastError == 0)
            {
                rasstatus = UnMarshalRasGetConnectStatusParameters( pStats);
            }
            else
            {
                System.UnmanagedMemory.Memory.FreeHLocal(pStats);
            }
        }
        else
        {
            if( sEntryName == s80211b )
            {
                if( CardDetectGet() == true )
                {
                    rasstatus=RASCONNSTATE.RASCS_Connected;
                }
            }
        }
        return rasstatus;
    }

    /// <summary>
    /// Gives the member name for each listed state and "" for any other value.
    /// </summary>
    public string StatusMessage( RASCONNSTATE eStatus )
    {
        string sStatus = "" ;

        switch( eStatus )
        {
            case RASCONNSTATE.RASCS_OpenPort:
            sStatus = "RASCS_OpenPort";
            break;
            case RASCONNSTATE.RASCS_PortOpened:
            sStatus = "RASCS_PortOpened";
            break;
            case RASCONNSTATE.RASCS_ConnectDevice:
            sStatus = "RASCS_ConnectDevice";
            break;
            case RASCONNSTATE.RASCS_DeviceConnected:
            sStatus = "RASCS_DeviceConnected";
            break;
            case RASCONNSTATE.RASCS_AllDevicesConnected:
            sStatus = "RASCS_AllDevicesConnected";
            break;
            // authentication requests
            case RASCONNSTATE.RASCS_Authenticate :
            sStatus = "RASCS_Authenticate";
            break;
            case RASCONNSTATE.RASCS_AuthNotify:
            sStatus = "RASCS_AuthNotify";
            break;

            case RASCONNSTATE.RASCS_AuthRetry:
            sStatus = "RASCS_AuthRetry";
            break;
            case RASCONNSTATE.RASCS_AuthCallback:
            sStatus = "RASCS_AuthCallback";
            break;
            case RASCONNSTATE.RASCS_AuthChangePassword:
            sStatus = "RASCS_AuthChangePassword";
            break;
            case RASCONNSTATE.RASCS_AuthProject:
            sStatus = "RASCS_AuthProject";
            break;
            case RASCONNSTATE.RASCS_AuthLinkSpeed:
            sStatus = "RASCS_AuthLinkSpeed";
            break;
            case RASCONNSTATE.RASCS_AuthAck:
            sStatus = "RASCS_AuthAck";
            break;
            case RASCONNSTATE.RASCS_ReAuthenticate:
            sStatus = "RASCS_ReAuthenticate";
            break;
            case RASCONNSTATE.RASCS_Authenticated:
            sStatus = "RASCS_Authenticated";
            break;
            case RASCONNSTATE.RASCS_PrepareForCallback:
            sStatus = "RASCS_PrepareForCallback";
            break;
            case RASCONNSTATE.RASCS_WaitForModemReset:
            sStatus = "RASCS_WaitForModemReset";
            break;
            case RASCONNSTATE.RASCS_WaitForCallback:
            sStatus = "RASCS_WaitForCallback";
            break;
            case RASCONNSTATE.RASCS_Projected:
            sStatus = "RASCS_Projected";
            break;
            case RASCONNSTATE.RASCS_Interactive:
            sStatus = "RASCS_Interactive";
            break;
            case RASCONNSTATE.RASCS_RetryAuthentication:
            sStatus = "RASCS_RetryAuthentication";
            break;
            case RASCONNSTATE.RASCS_CallbackSetByCaller:
            sStatus = "RASCS_CallbackSetByCaller";
            break;
            case RASCONNSTATE.RASCS_PasswordExpired:		
            sStatus = "RASCS_PasswordExpired";
            break;
            case RASCONNSTATE.RASCS_Connected:
            sStatus = "RASCS_Connected";
            break;
            case RASCONNSTATE.RASCS_Disconnected:
            sStatus = "RASCS_Disconnected";
            break;


        }

        return sStatus;
    }

    #endregion
    #region public string[] EnumEntries()
    /// <summary>
    /// Returns a 20-slot array, or null when the native call fails. lpSize, lpEntries and lpParam
    /// are separate blocks, and each is released on every path.
    /// </summary>
    public string[] EnumEntries()
    {
        string[] sEntries = null;

        // This size must equal the 960-byte block allocated by MarshalRasEnumEntriesParameters.
        // Changing one without the other lets the call write past the block.
        IntPtr lpSize = MarshalInt(960) ;
        // Receives the number of entry records the native call wrote.
        IntPtr lpEntries = MarshalInt(0);
        IntPtr lpParam = MarshalRasEnumEntriesParameters( );
        
        iLastError = WinAPI.RasEnumEntries( IntPtr.Zero , IntPtr.Zero , lpParam , lpSize , lpEntries );
        if (iLastError == 0)
        {
            // UnMarshalInt reads the count and frees lpEntries, which is why only the failure
            // branch frees it directly.
            sEntries = UnMarshalRasEnumEntriesParameters(lpParam , UnMarshalInt (lpEntries ) );
            
        }
        else
        {
            System.UnmanagedMemory.Memory.FreeHLocal(lpEntries);
        }
        
        System.UnmanagedMemory.Memory.FreeHLocal(lpSize);
        System.UnmanagedMemory.Memory.FreeHLocal(lpParam);

        return sEntries;
    }
    #endregion
    #region public bool Open( string sRasEntry )
    /// <summary>
    /// A timeout of 0 skips the wait for a new IP address, so this returns as soon as the dial or
    /// card step ends.
    /// </summary>
    public bool Open( string sRasEntry )
    {
        return Open( sRasEntry , "" , "" , "" , 0 );
    }

    /// <summary>
    /// Dials with empty user name, password and phone number strings, which copy no characters into
    /// the dial block.
    /// </summary>
    public bool Open( string sRasEntry , long lMilliSeconds)
    {
        return Open( sRasEntry , "" , "" , "" , lMilliSeconds );
    }

    /// <summary>
    /// On the wireless path there is no dialing and no Close. The card is enabled only if it is not
    /// already detected, the result is true whatever the enable call returns, and a fixed
    /// five-second sleep follows. If the card was already up, the timeout is zeroed so no IP wait
    /// runs. On the dial path, Close runs first, then RasDial with no notifier, which blocks until
    /// the dial ends, and the name is stored only on success. Either way, a positive timeout makes
    /// the result the outcome of WaitForIPAddress.
    /// </summary>
    public bool Open( string sRasEntry ,string sUserName , string sPassword , string sPhoneNumber , long lMilliSeconds)
    {
        bool bResult = false;

        if( sRasEntry == s80211b )
        {
            iLastError = 0;
            sEntryName = sRasEntry;
            if( CardDetectGet() == true )
            {	// already connected
                lMilliSeconds = 0;
            }
            else
            {
                CardDetectEnable();
            }
            bResult=true;
            System.Threading.Thread.Sleep(5000);
        }
        else
        {
            // Hangs up any earlier handle and clears the entry name before the new dial, so a
            // failed dial leaves no entry name recorded.
            Close();

            IntPtr lpParam = MarshalRasDialParameters( sRasEntry, sUserName  , sPassword , sPhoneNumber );

            // pRasConn is passed by reference so the native call fills in the handle that Status
            // and Close use later.
            iLastError = WinAPI.RasDial( IntPtr.Zero , IntPtr.Zero , lpParam , 0 , IntPtr.Zero , ref pRasConn );
            if (iLastError == 0)
            {
                bResult = true;
                sEntryName = sRasEntry;
            }

            // The dial block holds the password and is released right after the call, whether it
            // succeeded or not.
            System.UnmanagedMemory.Memory.FreeHLocal(lpParam);
        }

        if (bResult == true && lMilliSeconds > 0)
        {
            bResult = WaitForIPAddress(lMilliSeconds);
        }

        return bResult;
    }
    #endregion
#region public bool WaitForIPAddress( long lMilliSeconds )
    /// <summary>
    /// Polls once a second, resolving the host's current addresses and comparing each one with the
    /// constructor's snapshot. Time is counted in 1000 ms steps, not measured, so lMilliSeconds of
    /// 2500 allows checks at counts 0, 1000 and 2000 and returns after about three seconds plus
    /// lookup time. A value of 0 or less runs no check and returns false.
    /// </summary>
    public bool WaitForIPAddress( long lMilliSeconds )
    {
        long lTime = 0;
        bool bResult = false;
        // Preset so that a timeout leaves LastError reading ERROR_PORT_NOT_CONNECTED; only finding
        // a new address clears it to 0.
        iLastError = 606 ;
        bool bWaiting  = true ;

        while ( bWaiting == true && lTime < lMilliSeconds )
        {
            System.Net.IPAddress[] IPS = System.Net.Dns.Resolve( System.Net.Dns.GetHostName() ).AddressList;
            foreach ( System.Net.IPAddress ip in IPS )
            { // loop through current IP addresses , check to see if any are new
                bool bMatch = false;
                foreach ( System.Net.IPAddress ipold in oIPAddress)
                {
                    // Compares the text forms, so the same address held in two IPAddress objects
                    // counts as already known.
                    if( ipold.ToString() == ip.ToString() )
                    {
                        bMatch = true;
                    }
                }
                if( bMatch == false )
                { // found a new IP address
                    bWaiting = false;
                    bResult = true;
                    iLastError = 0 ;
                    // Leaves only the inner address loop; the one-second sleep below still runs
                    // before bWaiting stops the outer loop.
                    break;
                }
            }
            System.Threading.Thread.Sleep( 1000 );
            lTime = lTime + 1000;
        }


        return bResult;
    }
#endregion
    #region public void Close()
    /// <summary>
    /// The wireless entry disables the card, and a dial handle still held, even from before a
    /// wireless Open, is hung up. The entry name is always cleared, so a later Status without a
    /// handle reports Disconnected.
    /// </summary>
    public void Close()
    {
        if( sEntryName == s80211b )
        {
            CardDetectDisable();
        }
        if( pRasConn != IntPtr.Zero)
        {
            WinAPI.RasHangUp ( pRasConn ) ;
            // Zeroing the handle keeps a second Close from hanging up again and sends Status down
            // the no-handle branch.
            pRasConn = IntPtr.Zero ;
        }
        sEntryName = "";
    }
#endregion
    #region public string LastError
    /// <summary>
    /// Translates the code from the most recent call that set iLastError. A success leaves 0, which
    /// has no case and reads "Unknown error:0".
    /// </summary>
    public string LastError
    {
        get
        {
                return GetErrorDescription( iLastError );
        }
    }
#endregion
    #region public string EntryName
    public string EntryName
    {
        get
        {
            return sEntryName ;
        }
    }
#endregion

#region private string GetErrorDescription(int iError)
    /// <summary>
    /// Maps the RAS codes 600 through 758 to their names, with 600 given as "Dial Pending".
    /// </summary>
    private string GetErrorDescription(int iError)
    {
        string sError = "";

        switch (iError)
        {
            case 600:
                sError="Dial Pending";
                break;
            case 601:
                sError="ERROR_INVALID_PORT_HANDLE";
                break;
            case 602:
                sError="ERROR_PORT_ALREADY_OPEN";
                break;
            case 603:
                sError="ERROR_BUFFER_TOO_SMALL";
                break;
            case 604:
                sError="ERROR_WRONG_INFO_SPECIFIED";
                break;
            case 605:
                sError="ERROR_CANNOT_SET_PORT_INFO";
                break;
            case 606:
                sError="ERROR_PORT_NOT_CONNECTED";
                break;
            case 607:
                sError="ERROR_EVENT_INVALID";
                break;
            case 608:
                sError="ERROR_DEVICE_DOES_NOT_EXIST";
                break;
            case 609:
                sError="ERROR_DEVICETYPE_DOES_NOT_EXIST";
                break;
            case 610:
                sError="ERROR_BUFFER_INVALID";
                break;
            case 611:
                sError="ERROR_ROUTE_NOT_AVAILABLE";
                break;
            case 612:
                sError="ERROR_ROUTE_NOT_ALLOCATED";
                break;
            case 613:
                sError="ERROR_INVALID_COMPRESSION_SPECIFIED";
                break;
            case 614:
                sError="ERROR_OUT_OF_BUFFERS";
                break;
            case 615:
                sError="ERROR_PORT_NOT_FOUND";
                break;
            case 616:
                sError="ERROR_ASYNC_REQUEST_PENDING";
                break;
            case 617:
                sError="ERROR_ALREADY_DISCONNECTING";
                break;
            case 618:
                sError="ERROR_PORT_NOT_OPEN";
                break;
            case 619:
                sError="ERROR_PORT_DISCONNECTED";
                break;
            case 620:
                sError="ERROR_NO_ENDPOINTS";
                break;
            case 621:
                sError="ERROR_CANNOT_OPEN_PHONEBOOK";
                break;
            case 622:
                sError="ERROR_CANNOT_LOAD_PHONEBOOK";
                break;
            case 623:
                sError="ERROR_CANNOT_FIND_PHONEBOOK_ENTRY";
                break;
            case 624:
                sError="ERROR_CANNOT_WRITE_PHONEBOOK";
                break;
            case 625:
                sError="ERROR_CORRUPT_PHONEBOOK";
                break;
            case 626:
                sError="ERROR_CANNOT_LOAD_STRING";
                break;
            case 627:
                sError="ERROR_KEY_NOT_FOUND";
                break;
            case 628:
                sError="ERROR_DISCONNECTION";
                break;
            case 629:
                sError="ERROR_REMOTE_DISCONNECTION";
                break;
            case 630:
                sError="ERROR_HARDWARE_FAILURE";
                break;
            case 631:
                sError="ERROR_USER_DISCONNECTION";
                break;
            case 632:
                sError="ERROR_INVALID_SIZE";
                break;
            case 633:
                sError="ERROR_PORT_NOT_AVAILABLE";
                break;
            case 634:
                sError="ERROR_CANNOT_PROJECT_CLIENT";
                break;
            case 635:
                sError="ERROR_UNKNOWN";
                break;
            case 636:
                sError="ERROR_WRONG_DEVICE_ATTACHED";
                break;
            case 637:
                sError="ERROR_BAD_STRING";
                break;
            case 638:
                sError="ERROR_REQUEST_TIMEOUT";
                break;
            case 639:
                sError="ERROR_CANNOT_GET_LANA";
                break;
            case 640:
                sError="ERROR_NETBIOS_ERROR";
                break;
            case 641:
                sError="ERROR_SERVER_OUT_OF_RESOURCES";
                break;
            case 642:
                sError="ERROR_NAME_EXISTS_ON_NET";
                break;
            case 643:
                sError="ERROR_SERVER_GENERAL_NET_FAILURE";
                break;
            case 644:
                sError="WARNING_MSG_ALIAS_NOT_ADDED";
                break;
            case 645:
                sError="ERROR_AUTH_INTERNAL";
                break;
            case 646:
                sError="ERROR_RESTRICTED_LOGON_HOURS";
                break;
            case 647:
                sError="ERROR_ACCT_DISABLED";
                break;
            case 648:
                sError="ERROR_PASSWD_EXPIRED";
                break;
            case 649:
                sError="ERROR_NO_DIALIN_PERMISSION";
                break;
            case 650:
                sError="ERROR_SERVER_NOT_RESPONDING";
                break;
            case 651:
                sError="ERROR_FROM_DEVICE";
                break;
            case 652:
                sError="ERROR_UNRECOGNIZED_RESPONSE";
                break;
            case 653:
                sError="ERROR_MACRO_NOT_FOUND";
                break;
            case 654:
                sError="ERROR_MACRO_NOT_DEFINED";
                break;
            case 655:
                sError="ERROR_MESSAGE_MACRO_NOT_FOUND";
                break;
            case 656:
                sError="ERROR_DEFAULTOFF_MACRO_NOT_FOUND";
                break;
            case 657:
                sError="ERROR_FILE_COULD_NOT_BE_OPENED";
                break;
            case 658:
                sError="ERROR_DEVICENAME_TOO_LONG";
                break;
            case 659:
                sError="ERROR_DEVICENAME_NOT_FOUND";
                break;
            case 660:
                sError="ERROR_NO_RESPONSES";
                break;
            case 661:
                sError="ERROR_NO_COMMAND_FOUND";
                break;
            case 662:
                sError="ERROR_WRONG_KEY_SPECIFIED";
                break;
            case 663:
                sError="ERROR_UNKNOWN_DEVICE_TYPE";
                break;
            case 664:
                sError="ERROR_ALLOCATING_MEMORY";
                break;
            case 665:
                sError="ERROR_PORT_NOT_CONFIGURED";
                break;
            case 666:
                sError="ERROR_DEVICE_NOT_READY";
                break;
            case 667:
                sError="ERROR_READING_INI_FILE";
                break;
            case 668:
                sError="ERROR_NO_CONNECTION";
                break;
            case 669:
                sError="ERROR_BAD_USAGE_IN_INI_FILE";
                break;
            case 670:
                sError="ERROR_READING_SECTIONNAME";
                break;
            case 671:
                sError="ERROR_READING_DEVICETYPE";
                break;
            case 672:
                sError="ERROR_READING_DEVICENAME";
                break;
            case 673:
                sError="ERROR_READING_USAGE";
                break;
            case 674:
                sError="ERROR_READING_MAXCONNECTBPS";
                break;
            case 675:
                sError="ERROR_READING_MAXCARRIERBPS";
                break;
            case 676:
                sError="ERROR_LINE_BUSY";
                break;
            case 677:
                sError="ERROR_VOICE_ANSWER";
                break;
            case 678:
                sError="ERROR_NO_ANSWER";
                break;
            case 679:
                sError="ERROR_NO_CARRIER";
                break;
            case 680:
                sError="ERROR_NO_DIALTONE";
                break;
            case 681:
                sError="ERROR_IN_COMMAND";
                break;
            case 682:
                sError="ERROR_WRITING_SECTIONNAME";
                break;
            case 683:
                sError="ERROR_WRITING_DEVICETYPE";
                break;
            case 684:
                sError="ERROR_WRITING_DEVICENAME";
                break;
            case 685:
                sError="ERROR_WRITING_MAXCONNECTBPS";
                break;
            case 686:
                sError="ERROR_WRITING_MAXCARRIERBPS";
                break;
            case 687:
                sError="ERROR_WRITING_USAGE";
                break;
            case 688:
                sError="ERROR_WRITING_DEFAULTOFF";
                break;
            case 689:
                sError="ERROR_READING_DEFAULTOFF";
                break;
            case 690:
                sError="ERROR_EMPTY_INI_FILE";
                break;
            case 691:
                sError="ERROR_AUTHENTICATION_FAILURE";
                break;
            case 692:
                sError="ERROR_PORT_OR_DEVICE";
                break;
            case 693:
                sError="ERROR_NOT_BINARY_MACRO";
                break;
            case 694:
                sError="ERROR_DCB_NOT_FOUND";
                break;
            case 695:
                sError="ERROR_STATE_MACHINES_NOT_STARTED";
                break;
            case 696:
                sError="ERROR_STATE_MACHINES_ALREADY_STARTED";
                break;
            case 697:
                sError="ERROR_PARTIAL_RESPONSE_LOOPING";
                break;
            case 698:
                sError="ERROR_UNKNOWN_RESPONSE_KEY";
                break;
            case 699:
                sError="ERROR_RECV_BUF_FULL";
                break;
            case 700:
                sError="ERROR_CMD_TOO_LONG";
                break;
            case 701:
                sError="ERROR_UNSUPPORTED_BPS";
                break;
            case 702:
                sError="ERROR_UNEXPECTED_RESPONSE";
                break;
            case 703:
                sError="ERROR_INTERACTIVE_MODE";
                break;
            case 704:
                sError="ERROR_BAD_CALLBACK_NUMBER";
                break;
            case 705:
                sError="ERROR_INVALID_AUTH_STATE";
                break;
            case 706:
                sError="ERROR_WRITING_INITBPS";
                break;
            case 707:
                sError="ERROR_X25_DIAGNOSTIC";
                break;
            case 708:
                sError="ERROR_ACCT_EXPIRED";
                break;
            case 709:
                sError="ERROR_CHANGING_PASSWORD";
                break;
            case 710:
                sError="ERROR_OVERRUN";
                break;
            case 711:
                sError="ERROR_RASMAN_CANNOT_INITIALIZE\t";
                break;
            case 712:
                sError="ERROR_BIPLEX_PORT_NOT_AVAILABLE";
                break;
            case 713:
                sError="ERROR_NO_ACTIVE_ISDN_LINES";
                break;
            case 714:
                sError="ERROR_NO_ISDN_CHANNELS_AVAILABLE";
                break;
            case 715:
                sError="ERROR_TOO_MANY_LINE_ERRORS";
                break;
            case 716:
                sError="ERROR_IP_CONFIGURATION";
                break;
            case 717:
                sError="ERROR_NO_IP_ADDRESSES";
                break;
            case 718:
                sError="ERROR_PPP_TIMEOUT";
                break;
            case 719:
                sError="ERROR_PPP_REMOTE_TERMINATED";
                break;
            case 720:
                sError="ERROR_PPP_NO_PROTOCOLS_CONFIGURED";
                break;
            case 721:
                sError="ERROR_PPP_NO_RESPONSE";
                break;
            case 722:
                sError="ERROR_PPP_INVALID_PACKET";
                break;
            case 723:
                sError="ERROR_PHONE_NUMBER_TOO_LONG";
                break;
            case 724:
                sError="ERROR_IPXCP_NO_DIALOUT_CONFIGURED";
                break;
            case 725:
                sError="ERROR_IPXCP_NO_DIALIN_CONFIGURED";
                break;
            case 726:
                sError="ERROR_IPXCP_DIALOUT_ALREADY_ACTIVE";
                break;
            case 727:
                sError="ERROR_ACCESSING_TCPCFGDLL";
                break;
            case 728:
                sError="ERROR_NO_IP_RAS_ADAPTER";
                break;
            case 729:
                sError="ERROR_SLIP_REQUIRES_IP";
                break;
            case 730:
                sError="ERROR_PROJECTION_NOT_COMPLETE";
                break;
            case 731:
                sError="ERROR_PROTOCOL_NOT_CONFIGURED";
                break;
            case 732:
                sError="ERROR_PPP_NOT_CONVERGING";
                break;
            case 733:
                sError="ERROR_PPP_CP_REJECTED";
                break;
            case 734:
                sError="ERROR_PPP_LCP_TERMINATED";
                break;
            case 735:
                sError="ERROR_PPP_REQUIRED_ADDRESS_REJECTED";
                break;
            case 736:
                sError="ERROR_PPP_NCP_TERMINATED";
                break;
            case 737:
                sError="ERROR_PPP_LOOPBACK_DETECTED";
                break;
            case 738:
                sError="ERROR_PPP_NO_ADDRESS_ASSIGNED";
                break;
            case 739:
                sError="ERROR_CANNOT_USE_LOGON_CREDENTIALS";
                break;
            case 740:
                sError="ERROR_TAPI_CONFIGURATION";
                break;
            case 741:
                sError="ERROR_NO_LOCAL_ENCRYPTION";
                break;
            case 742:
                sError="ERROR_NO_REMOTE_ENCRYPTION";
                break;
            case 743:
                sError="ERROR_REMOTE_REQUIRES_ENCRYPTION";
                break;
            case 744:
                sError="ERROR_IPXCP_NET_NUMBER_CONFLICT";
                break;
            case 745:
                sError="ERROR_INVALID_SMM";
                break;
            case 746:
                sError="ERROR_SMM_UNINITIALIZED";
                break;
            case 747:
                sError="ERROR_NO_MAC_FOR_PORT";
                break;
            case 748:
                sError="ERROR_SMM_TIMEOUT";
                break;
            case 749:
                sError="ERROR_BAD_PHONE_NUMBER";
                break;
            case 750:
                sError="ERROR_WRONG_MODULE";
                break;
            case 751:
                sError="ERROR_PPP_MAC";
                break;
            case 752:
                sError="ERROR_PPP_LCP";
                break;
            case 753:
                sError="ERROR_PPP_AUTH";
                break;
            case 754:
                sError="ERROR_PPP_NCP";
                break;
            case 755:
                sError="ERROR_POWER_OFF";
                break;
            case 756:
                sError="ERROR_POWER_OFF_CD";
                break;
            case 757:
                sError="ERROR_DIAL_ALREADY_IN_PROGRESS";
                break;
            case 758:
                sError="ERROR_RASAUTO_CANNOT_INITIALIZE";
                break;


            // Any other code gives "Unknown error:" plus the stored iLastError, which is the value
            // LastError passes in.
            default:
                sError="Unknown error:" + iLastError.ToString();
                break;
        }
        return sError ;
    }

    #endregion
    #region Marshal functions
    /// <summary>
    /// Builds the 1464-byte dial block, with its size in the first four bytes and then UTF-16
    /// strings copied at fixed byte offsets. Each field's room is the gap to the next offset: the
    /// 42 bytes between 4 and 46 give the entry name 21 characters. Nothing checks lengths, so
    /// callers must keep each string within its room or it spills into the next field. A null
    /// string throws at ToCharArray.
    /// </summary>
    private IntPtr MarshalRasDialParameters( string sRasEntry , string sUserName , string sPassword , string sPhoneNumber )
    {
        int iSize = 1464 ;
        IntPtr lpMemory = System.UnmanagedMemory.Memory.AllocHLocal(iSize);
        // When allocation fails, nothing is written and IntPtr.Zero goes back to Open.
        if (lpMemory != IntPtr.Zero)
        {
            System.Runtime.InteropServices.Marshal.WriteInt32(lpMemory,iSize);
            IntPtr lpField = new IntPtr(lpMemory.ToInt32() + 4);
            char [] sField = sRasEntry.ToCharArray();
            // Marshal.Copy writes the characters alone, with no terminating zero.
            System.Runtime.InteropServices.Marshal.Copy ( sField , 0, lpField , sField.Length) ;

            lpField = new IntPtr(lpMemory.ToInt32() + 46);
            sField = sPhoneNumber.ToCharArray();
            System.Runtime.InteropServices.Marshal.Copy ( sField , 0, lpField , sField.Length) ;

            lpField = new IntPtr(lpMemory.ToInt32() + 304);
            // The callback number is left empty.
            sField = "".ToCharArray();
            System.Runtime.InteropServices.Marshal.Copy ( sField , 0, lpField , sField.Length) ;

            lpField = new IntPtr(lpMemory.ToInt32() + 402);
            sField = sUserName.ToCharArray();
            System.Runtime.InteropServices.Marshal.Copy ( sField , 0, lpField , sField.Length) ;

            lpField = new IntPtr(lpMemory.ToInt32() + 916);
            sField = sPassword.ToCharArray();
            System.Runtime.InteropServices.Marshal.Copy ( sField , 0, lpField , sField.Length) ;

            // The last field runs 34 bytes to the end of the block and is also left empty.
            lpField = new IntPtr(lpMemory.ToInt32() + 1430);
            sField = "".ToCharArray();
            System.Runtime.InteropServices.Marshal.Copy ( sField , 0, lpField , sField.Length) ;
        }
        return lpMemory ;
    }

    /// <summary>
    /// 960-byte block for the entry-name records that the native enumeration fills.
    /// </summary>
    private IntPtr MarshalRasEnumEntriesParameters(  )
    {
        int iSize = 960 ;
        IntPtr lpMemory = System.UnmanagedMemory.Memory.AllocHLocal(iSize);
        if (lpMemory != IntPtr.Zero)
        {
            // 48 here is the size of one entry record, not of the block; EnumEntries passes the
            // block size separately through lpSize. At 48 bytes each, the block holds 20 records,
            // matching the 20-slot result array.
            System.Runtime.InteropServices.Marshal.WriteInt32(lpMemory,48);
        }
        return lpMemory ;
    }

    /// <summary>
    /// 304-byte status block with its size in the first int; the state is read back from offset 4.
    /// </summary>
    private IntPtr MarshalRasGetConnectStatusParameters( )
    {
        int iSize = 304 ;
        IntPtr lpMemory = System.UnmanagedMemory.Memory.AllocHLocal(iSize);
        if (lpMemory != IntPtr.Zero)
        {
            System.Runtime.InteropServices.Marshal.WriteInt32(lpMemory,iSize);
        }
        return lpMemory ;
    }

    /// <summary>
    /// Four-byte block owned by the caller, who must pass it exactly once to UnMarshalInt or
    /// FreeHLocal.
    /// </summary>
    private IntPtr MarshalInt( int iValue )
    {
        IntPtr lpMemory = System.UnmanagedMemory.Memory.AllocHLocal(4);
        System.Runtime.InteropServices.Marshal.WriteInt32(lpMemory,iValue);
        return lpMemory ;
    }

    /// <summary>
    /// Frees the block after reading, so the pointer must not be used again.
    /// </summary>
    private int UnMarshalInt( IntPtr lpValue )
    {
        int iValue = System.Runtime.InteropServices.Marshal.ReadInt32 ( lpValue );
        System.UnmanagedMemory.Memory.FreeHLocal( lpValue );

        return iValue ;
    }
    
    /// <summary>
    /// Slot 0 holds the wireless entry when its control is present, which shifts the RAS names up
    /// by one. With the control present and 3 entries, i runs from 1 to 3, and slots 4 to 19 stay
    /// null. The 20-slot bound means at most 19 RAS names fit when slot 0 is taken.
    /// </summary>
    private string[] UnMarshalRasEnumEntriesParameters( IntPtr lpParams , int iEntries )
    {
        string [] sEntries = new string[20] ;
        int iStart = 0;

        if( RAS.Have80211Control() == true )
        {
            sEntries[0] = s80211b ;
            iStart = 1 ;
        }

        // Skips the size int of the first record to reach its name; each later name is 48 bytes
        // further on.
        IntPtr lpEntry = new IntPtr(lpParams.ToInt32() + 4);

        for( int i = iStart ; i < iEntries + iStart && i < sEntries.Length ; i++ )
        {
            string sName;
            sName = System.Runtime.InteropServices.Marshal.PtrToStringUni( lpEntry  );
            // An empty name leaves the slot null and does not move lpEntry, so every later slot
            // reads the same empty name.
            if( sName != "" )
            {
                sEntries[i] = sName ;
                lpEntry = new IntPtr(lpEntry.ToInt32() + 48);
            }
        }

        return sEntries ;
    }


    private RASCONNSTATE UnMarshalRasGetConnectStatusParameters(IntPtr lpParams)
    {
        RASCONNSTATE rasstatus=RASCONNSTATE.RASCS_Disconnected;
        // The state is the int right after the size field. The block is freed here, so Status must
        // not touch pStats again.
        IntPtr lpStatus = new IntPtr(lpParams.ToInt32() + 4);
        rasstatus = (RASCONNSTATE) System.Runtime.InteropServices.Marshal.ReadInt32(lpStatus);
        System.UnmanagedMemory.Memory.FreeHLocal(lpParams);

        return rasstatus;
    }


    #endregion
    #region public static bool Have80211Control()
/// <returns>returns true if 802.11b control exists else false</returns>
    public static bool Have80211Control()
    {
        bool bResult = false;
        try
        {
            // Probes by calling the card-detect query once and ignoring its result; only an
            // exception from the call makes this false.
            WinAPI.FENMEROCardDetectGet( 0 );
            bResult = true;
        }
        catch
        {
        }

        return bResult ;
    }
    #endregion
    #region public static bool CardDetectDisable()
    /// <summary>
    /// True only when the native disable call returns a positive value; a zero or negative return
    /// and any exception both give false.
    /// </summary>
    public static bool CardDetectDisable()
    {
        try
        {
            if(WinAPI.FENMEROCardDetectDisable( 0 ) > 0 )
            {
                return true ;
            }
        }
        catch
        {
        }
        return false ;
    }
#endregion
    #region public static bool CardDetectEnable()
    /// <summary>
    /// Follows the same rule: a positive native result means true, and anything else or an
    /// exception means false. Open ignores this result.
    /// </summary>
    public static bool CardDetectEnable()
    {
        try
        {
            if(WinAPI.FENMEROCardDetectEnable( 0 ) > 0)
            {
                return true ;
            }
        }
        catch
        {
        }
        return false ;
    }
        #endregion
    #region public static bool CardDetectGet()
    /// <summary>
    /// A positive native result means the card is detected. An exception counts as not detected, so
    /// Status and Open then act as if no card is present.
    /// </summary>
    public static bool CardDetectGet()
    {
        try
        {
            if(WinAPI.FENMEROCardDetectGet( 0 ) > 0 )
            {
                return true ;
            }
        }
        catch
        {
        }
        return false ;
    }
    #endregion
    }
}
