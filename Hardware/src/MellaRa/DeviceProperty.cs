/*
 * Maps each DeviceType member to display names, capability flags, transfer targets, size limits
 * and communication timing, so callers can branch on a device without knowing its model. Most
 * members are static switches that start from a default value and override it for the types they
 * list; each long or int overload only casts the number to DeviceType and forwards it. Several
 * answers are built from others: IsFlawDetector negates IsThicknessGage, IsCompactFlawDetector and
 * IsFlawDetectorNotEpoch4 remove the Epoch 4 and Windows CE groups from it, FTPClass reuses
 * GetDeviceName, GetDefaultBaudRate reuses GetDeviceType, and SetupDirectoryReadWaitTime reads
 * CommType. The class holds no fields, so calls may come in any order.
 */
using System;
using System.Collections;
using System.IO;

namespace MellaRa
{
	/// <summary>
	/// Has no fields and only static members, so callers use it without creating an instance.
	/// </summary>
	public class DeviceProperty
	{
		/// <summary>
		/// Returns the long display name, which FTPClass also places in element 2 of its result.
		/// Most types get a fixed string, while a few are built from the enum identifier, and
		/// GetDeviceType turns these names back into types.
		/// </summary>
		public static string GetDeviceName(DeviceType eDeviceType)
		{
			string strDevice = "";

			switch (eDeviceType)
			{
				case DeviceType.device_25dl:		strDevice = "25DL";						break;
                case DeviceType.device_25dlhp:      strDevice = "25HPDL";					break;
                case DeviceType.device_25dlp:		strDevice = "25DL PLUS";				break;
                case DeviceType.device_25dlrr:      strDevice = "25DLRR";					break;				
				case DeviceType.device_25hpdlp:		strDevice = "25HP PLUS";				break;
				case DeviceType.device_25mmdlp:     strDevice = "25MM PLUS";				break;
				case DeviceType.device_25mxdlp:     strDevice = "25MX PLUS";				break;				
				case DeviceType.device_25p:			strDevice = "25PLUS";					break;
				case DeviceType.device_26dlplus:    strDevice = "26DL PLUS";                break;				
				// device_35 has a case that assigns nothing, so it returns the empty string from
				// the initializer. Types with no case at all, such as device_38dlp_rs232, return
				// it too.
				case DeviceType.device_35:													break;
				case DeviceType.device_35dl:
				// 35DL and its RS232 variant share one name, so GetDeviceType("35DL") returns
				// device_35dl and the RS232 type cannot be recovered from this string.
				case DeviceType.device_35dl_rs232:	strDevice = "35DL";						break;
				case DeviceType.device_35dlhp:
				case DeviceType.device_35dlhp_rs232:strDevice = "35HPDL";					break;
				case DeviceType.device_epochltcolor:strDevice = "EPOCH LT COLOR";   		break;
				case DeviceType.device_epoch600:	strDevice = "EPOCH 600";				break;
				case DeviceType.device_epoch650:	strDevice = "EPOCH 650";				break;
				case DeviceType.device_epoch6lt:	strDevice = "EPOCH 6LT";				break;
				case DeviceType.device_36dlp:		strDevice = "36DL PLUS";				break;
				case DeviceType.device_37dlp:		strDevice = "37DL PLUS";				break;
				case DeviceType.device_38dlp:		strDevice = "38DL PLUS";				break;
				case DeviceType.device_45mg:		strDevice = "45MG";						break;
				case DeviceType.device_epoch4:
				case DeviceType.device_epochlt:
				case DeviceType.device_epoch4b:
				case DeviceType.device_epochxt:
				case DeviceType.device_epoch1000:
				case DeviceType.device_epoch1000i:	
					// Builds the name from the enum identifier, so renaming a member changes the
					// text. For example, device_epoch1000i becomes DEVICE_EPOCH1000I, then
					// EPOCH1000I, then EPOCH 1000I, which GetDeviceType maps back to the same
					// type, just as EPOCHLT becomes EPOCH LT.
					strDevice = eDeviceType.ToString().ToUpper().Replace("DEVICE_","");
					strDevice = strDevice.Replace("EPOCH", "EPOCH ");
					break;
				case DeviceType.device_epoch4plus:	strDevice = "EPOCH 4Plus";				break;
				case DeviceType.device_mg2:			strDevice = "MG2-DL";					break;
				case DeviceType.device_27mg:		strDevice = "MG27";						break;
				case DeviceType.device_8500:
				case DeviceType.device_26xtdl:
				case DeviceType.device_unknown:
				// Uses the same identifier-based naming without the EPOCH spacing: device_26xtdl
				// gives 26XTDL and device_unknown gives UNKNOWN. GetDeviceType has no UNKNOWN key,
				// so that name falls to its default and still yields device_unknown.
				case DeviceType.device_8000:		strDevice = eDeviceType.ToString().ToUpper().Replace("DEVICE_", "");	break;
				case DeviceType.device_epochAFD_PA: strDevice = "EPOCH AFD/PA";				break;
			}

			return strDevice;
		}

		/// <summary>
		/// GetDeviceShortName is used when callers need an abbreviated device name
		/// </summary>
		public static string GetDeviceShortName(DeviceType eDeviceType)
		{
			// Differs from GetDeviceName mostly for the PLUS models, which get compact forms such
			// as 25DLP and 36DLP, and for EPOCH LT COLOR, which becomes EPOCH LTC. It also names
			// device_38dlp_rs232 as 38DLP, which GetDeviceType maps to device_38dlp. device_35
			// still yields the empty string.
			string strDevice = "";

			switch (eDeviceType)
			{
				case DeviceType.device_25dl:		strDevice = "25DL";										break;
                case DeviceType.device_25dlhp:      strDevice = "25HPDL";									break;
				case DeviceType.device_25dlp:		strDevice = "25DLP";									break;
				case DeviceType.device_25hpdlp:		strDevice = "25HPDLP";	 								break;
				case DeviceType.device_25mmdlp:     strDevice = "25MMDLP";									break;
				case DeviceType.device_25mxdlp:     strDevice = "25MXDLP";									break;
				case DeviceType.device_25p:			strDevice = "25PLUS";									break;
				case DeviceType.device_36dlp:       strDevice = "36DLP";									break;
				case DeviceType.device_37dlp:		strDevice = "37DLP";									break;
				case DeviceType.device_25dlrr:      strDevice = "25DLRR";									break;
				case DeviceType.device_26dlplus:    strDevice = "26DLP";									break;
				case DeviceType.device_35:																	break;
				case DeviceType.device_35dl:
				case DeviceType.device_35dl_rs232:	strDevice = "35DL";										break;
				case DeviceType.device_35dlhp:		
				case DeviceType.device_35dlhp_rs232:strDevice = "35HPDL";									break;
				case DeviceType.device_epochltcolor:strDevice = "EPOCH LTC";							break;
				case DeviceType.device_epoch600:	strDevice = "EPOCH 600";								break;
				case DeviceType.device_epoch650:	strDevice = "EPOCH 650";								break;
				case DeviceType.device_epoch6lt:	strDevice = "EPOCH 6LT";								break;
				case DeviceType.device_38dlp:		                                                      
				case DeviceType.device_38dlp_rs232:	strDevice = "38DLP";									break;
				case DeviceType.device_45mg:		strDevice = "45MG";										break;
				case DeviceType.device_epoch4:
				case DeviceType.device_epochlt:
				case DeviceType.device_epoch4b:
                case DeviceType.device_epochxt:
                case DeviceType.device_epoch1000:
                case DeviceType.device_epoch1000i:	
					strDevice = eDeviceType.ToString().ToUpper().Replace("DEVICE_","");
					strDevice = strDevice.Replace("EPOCH", "EPOCH ");
					break;
				case DeviceType.device_epoch4plus:	strDevice = "EPOCH 4Plus";								break;
				case DeviceType.device_mg2:			strDevice = "MG2-DL";									break;
				case DeviceType.device_27mg:		strDevice = "MG27";										break;
				case DeviceType.device_8500:
				case DeviceType.device_26xtdl:		
				case DeviceType.device_unknown:
				case DeviceType.device_8000:		strDevice = eDeviceType.ToString().ToUpper().Replace("DEVICE_", "");		break;
				case DeviceType.device_epochAFD_PA: strDevice = "EPOCH AFD/PA";				break;
			}

			return strDevice; 
		}

		/// <summary>
		/// Parses a display or short name back into a DeviceType, and several spellings can map to
		/// one type, including both forms produced above. Matching is exact and case-sensitive
		/// after trimming, so "EPOCH 4Plus" matches but "EPOCH 4PLUS" or "epoch 4" return
		/// device_unknown.
		/// </summary>
		public static DeviceType GetDeviceType( string strName )
		{
			DeviceType retVal = DeviceType.device_unknown;
			// Trim lets names with surrounding whitespace match, so " 45MG " gives device_45mg. A
			// null strName throws NullReferenceException here.
			string strKey = strName.Trim();

			switch (strKey)
			{
				case "EPOCH 4":		retVal = DeviceType.device_epoch4;		break;
				case "EPOCH 4B":	retVal = DeviceType.device_epoch4b;		break;
				case "EPOCH 4Plus": retVal = DeviceType.device_epoch4plus;	break;	  
				case "EPOCH LT":	retVal = DeviceType.device_epochlt;		break;
				case "MG2":     	   
				case "MG2DL":       
				case "MG2-DL":      retVal = DeviceType.device_mg2;			break;
				case "MG27":		retVal = DeviceType.device_27mg;		break;
				case "25PLUS":		retVal = DeviceType.device_25p;			break;
				case "25DLP":       
				case "25DL PLUS":	retVal = DeviceType.device_25dlp;		break;
				case "25HPDLP":		
				case "25HP PLUS":	retVal = DeviceType.device_25hpdlp;		break;
                case "25MMDLP":     
				case "25MM PLUS":	retVal = DeviceType.device_25mmdlp;		break;
                case "25MXDLP":     
				case "25MX PLUS":	retVal = DeviceType.device_25mxdlp;		break;
				case "35":			retVal = DeviceType.device_35;			break;
                case "35DL":		retVal = DeviceType.device_35dl;		break;
                case "EPOCH LT COLOR": 
                case "EPOCH LTC":        
				case "EPOCH LTC ELNETO":	retVal = DeviceType.device_epochltcolor;break;
				case "35DL_RS232":	retVal = DeviceType.device_35dl_rs232;	break;
				case "35HPDL_RS232":
				case "35DLHP_RS232":retVal = DeviceType.device_35dlhp_rs232;break;
				case "35HPDL":       
				case "35DLHP":		retVal = DeviceType.device_35dlhp;		break;
				case "36DLP":       
				case "36DL PLUS":	retVal = DeviceType.device_36dlp;		break;
				case "37DLP":       
				case "37DL PLUS":	retVal = DeviceType.device_37dlp;		break;
                case "8500":		retVal = DeviceType.device_8500;		break;
                case "25DL":		retVal = DeviceType.device_25dl;		break;
                case "25DLHP":      
				case "25HPDL":		retVal = DeviceType.device_25dlhp;		break;
                case "25DLRR":
				case "25RRDL":		retVal = DeviceType.device_25dlrr;		break;
				case "26XTDL":		retVal = DeviceType.device_26xtdl;		break;
				case "26DLP":       
				case "26DLPLUS" :   
				case "26DL PLUS":	retVal = DeviceType.device_26dlplus;	break;
				case "8000":		retVal = DeviceType.device_8000;		break;

				case "EPOCH XT":	retVal = DeviceType.device_epochxt;		break;
				case "EPOCH AFD/PA":retVal = DeviceType.device_epochAFD_PA;	break;
                case "EPOCH 1000":  retVal = DeviceType.device_epoch1000;	break;
                case "EPOCH 1000i":
                case "EPOCH 1000I": retVal = DeviceType.device_epoch1000i;	break;
                case "EPOCH 600":	retVal = DeviceType.device_epoch600;	break;
                case "EPOCH 650":	retVal = DeviceType.device_epoch650;	break;
                case "EPOCH 6LT":	retVal = DeviceType.device_epoch6lt;	break;
				case "38":        
				case "38DLP":       
				case "38DL PLUS":	retVal = DeviceType.device_38dlp;		break;
				case "38DL PLUS (RS232)":
									retVal = DeviceType.device_38dlp_rs232; break;
				case "45":          
				case "45MG":		retVal = DeviceType.device_45mg;		break;
				// Unmatched names return device_unknown. The initializer already holds that value,
				// so this branch only restates it.
				default:			
                    retVal = DeviceType.device_unknown;						break;
			}

			return retVal;
		}

		public static bool IsThicknessGage( long iDevice )
		{
			// The long is cast straight to DeviceType with no range check, so a number with no
			// named member reaches each switch's default path, which here yields true. Every other
			// long or int overload in this class forwards in the same way.
			return IsThicknessGage( (DeviceType) iDevice );
		}

		public static bool IsThicknessGage( DeviceType eDevice )
		{
			// Starts true, so any value not listed below, including an undefined numeric cast,
			// counts as a thickness gage. The explicit true cases only spell out the gage list.
			bool bResult = true;

			switch( eDevice )
			{
				// device_unknown is grouped with the EPOCH models, so IsFlawDetector reports it as
				// a flaw detector. As a result, IsCompactFlawDetector and
				// GetGageViewSupportedFlawDetectorList both include it.
				case DeviceType.device_unknown:
				case DeviceType.device_epochxt:
				case DeviceType.device_epoch1000i:          
				case DeviceType.device_epochAFD_PA:
                case DeviceType.device_epoch1000:			
                case DeviceType.device_epochltcolor:
				case DeviceType.device_epoch600:
				case DeviceType.device_epoch650:
				case DeviceType.device_epoch6lt:
				case DeviceType.device_epochlt:
				case DeviceType.device_epoch4b:
				case DeviceType.device_epoch4plus:
				case DeviceType.device_epoch4:				bResult = false;			break;

				case DeviceType.device_36dlp:    
				case DeviceType.device_37dlp:
                case DeviceType.device_mg2:
                case DeviceType.device_38dlp:
                case DeviceType.device_45mg:
				case DeviceType.device_27mg:
                case DeviceType.device_35:
                case DeviceType.device_35dl:
                case DeviceType.device_35dlhp:
                case DeviceType.device_25p:
                case DeviceType.device_25dlp:
                case DeviceType.device_25hpdlp:
                case DeviceType.device_25mmdlp:
                case DeviceType.device_25mxdlp:
				case DeviceType.device_8500:
				case DeviceType.device_35dl_rs232:
				case DeviceType.device_35dlhp_rs232:
				case DeviceType.device_38dlp_rs232: 
                case DeviceType.device_25dl:
                case DeviceType.device_25dlhp:
                case DeviceType.device_25dlrr:
				case DeviceType.device_26xtdl:
				case DeviceType.device_26dlplus:
				case DeviceType.device_8000:				bResult = true;				break;
			}

			return bResult;
		}

		public static bool IsGageViewSupportedThicknessGage( long iDevice )
		{
			return IsGageViewSupportedThicknessGage( (DeviceType) iDevice );
		}

		/// <summary>
		/// A narrower list than IsThicknessGage: 25DL, 25HPDL, 25DLRR, 25PLUS, 26XTDL, 26DL PLUS,
		/// 8000 and the plain 35 are gages but return false here.
		/// GetGageViewSupportedThicknessGageList enumerates this predicate.
		/// </summary>
		public static bool IsGageViewSupportedThicknessGage( DeviceType eDevice )
		{
			bool bResult = false;

			switch( eDevice )
			{
				case DeviceType.device_36dlp:       				
				case DeviceType.device_37dlp:       
				case DeviceType.device_mg2:
                case DeviceType.device_38dlp:
                case DeviceType.device_45mg:
                case DeviceType.device_27mg:
                case DeviceType.device_35dl:
                case DeviceType.device_35dlhp:
                case DeviceType.device_25dlp:
                case DeviceType.device_25hpdlp:
                case DeviceType.device_25mmdlp:
                case DeviceType.device_25mxdlp:
				case DeviceType.device_8500:				
				case DeviceType.device_35dl_rs232:			
				case DeviceType.device_35dlhp_rs232:		
				case DeviceType.device_38dlp_rs232:   		bResult = true;		break;
			}

			return bResult;
		}


		public static bool IsFlawDetector( long iDevice )
		{
			return IsFlawDetector( (DeviceType) iDevice );
		}

		public static bool IsFlawDetector( DeviceType eDevice )
		{
			// Defined purely as the complement of IsThicknessGage. Adding a type to that gage
			// list, or leaving a new type unlisted there, therefore removes it from every
			// flaw-detector test built on this one.
			return ! IsThicknessGage( eDevice );
		}

		public static bool IsEpoch4FlawDetector( long iDevice )
		{
			return IsEpoch4FlawDetector( (DeviceType) iDevice );
		}

		/// <summary>
		/// These are the Epoch 4 family members that IsCompactFlawDetector and
		/// IsFlawDetectorNotEpoch4 exclude from the flaw detectors.
		/// </summary>
		public static bool IsEpoch4FlawDetector( DeviceType eDevice )
		{
			bool bResult = false;

			switch( eDevice )
			{
				case DeviceType.device_epoch4b:         
				case DeviceType.device_epochlt:    		
				case DeviceType.device_epoch4plus:	    
                case DeviceType.device_epoch4:				bResult = true;				break;
			}

			return bResult;
		}

		public static bool IsWindowsCeFlawDetector( long iDevice )
		{
			return IsWindowsCeFlawDetector( (DeviceType) iDevice );
		}

		/// <summary>
		/// The same four types form the ASYNC group in CommType and get the short values in
		/// CommOpenWaitTime and CommOpenRetries. DeviceSupportFlashDrive also returns true for
		/// exactly these four.
		/// </summary>
		public static bool IsWindowsCeFlawDetector( DeviceType eDevice )
		{
			bool bResult = false;

			switch( eDevice )
			{
				case DeviceType.device_epochxt:    			
                case DeviceType.device_epochAFD_PA:  
                case DeviceType.device_epoch1000:	    
                case DeviceType.device_epoch1000i:			bResult = true;				break;
			}

			return bResult;
		}

		public static bool IsCompactFlawDetector( long iDevice )
		{
			return IsCompactFlawDetector( (DeviceType) iDevice );
		}

		public static bool IsCompactFlawDetector(DeviceType eDevice)
		{
			// Uses non-short-circuit &, so all three predicates always run. The result is true for
			// EPOCH LT COLOR, 600, 650 and 6LT, and also for device_unknown, which is a flaw
			// detector but in neither excluded group. FileWriteLineWaitTime relies on this to give
			// those types 20.
			return (IsFlawDetector(eDevice) & (!IsEpoch4FlawDetector(eDevice)) & (!IsWindowsCeFlawDetector(eDevice)));
		}

		/// <summary>
		/// Returns true if it is a Flaw Detector but not EPOCH 4.  it returns false for thickness gages.
		/// Reason for this is so things can take on compact mode with just one device.
		/// </summary>
		public static bool IsFlawDetectorNotEpoch4(long iDevice)
		{
			return IsFlawDetectorNotEpoch4((DeviceType)iDevice);
		}

		public static bool IsFlawDetectorNotEpoch4(DeviceType eDevice)
		{
			// Unlike IsCompactFlawDetector, this keeps the Windows CE group. EPOCH XT, AFD/PA,
			// 1000 and 1000i therefore return true, along with the compact models and
			// device_unknown.
			bool bIsTrue = IsFlawDetector(eDevice);
			bIsTrue &= (!IsEpoch4FlawDetector(eDevice));
			return bIsTrue;
		}

		public static bool DeviceSupportFlashDrive( long iDevice )
		{
			return DeviceSupportFlashDrive( (DeviceType) iDevice );
		}

		public static bool DeviceSupportFlashDrive( DeviceType eDevice )
		{
			// True for exactly the four types for which IsFlashDevice builds a non-empty file
			// list.
			bool bSupports = false;

            switch (eDevice)
            {
                case DeviceType.device_epochxt:
                case DeviceType.device_epochAFD_PA:
                case DeviceType.device_epoch1000:
                case DeviceType.device_epoch1000i:
                    bSupports = true;
                    break;
			}

			return bSupports;
		}

        /// <summary>
        /// Decides whether a set of files matches the backup set of the given device. It counts how
        /// many file names appear in that device's expected list and requires the count to equal
        /// the list length. Names are lower-cased and trimmed before lookup, so BackupDB.sdf
        /// matches, and files not in the list are ignored.
        /// </summary>
        public static bool IsFlashDevice(DeviceType eDevice, FileInfo[] fiFlash)
        {
            // nIndex is the match counter. Types without a file list start it at -1, so with
            // nothing to search for the final comparison is -1 == 0 and returns false whatever
            // files are passed, including for the 38DL PLUS and 45MG cases below.
            int nIndex = 0;
            ArrayList alSearchFor = new ArrayList();

            switch (eDevice)
            {
                case DeviceType.device_epochxt:
                    alSearchFor.Add("backupdb.sdf");
                    alSearchFor.Add("backupparameters.sdf");
                    alSearchFor.Add("backupprobe.sdf");
                    break;
                // These types expect the three EPOCH XT files plus backuppaprobewedge.sdf, so all
                // four must be present.
                case DeviceType.device_epochAFD_PA:
                case DeviceType.device_epoch1000:
                case DeviceType.device_epoch1000i:
                    alSearchFor.Add("backupdb.sdf");
                    alSearchFor.Add("backupparameters.sdf");
                    alSearchFor.Add("backupprobe.sdf");
                    alSearchFor.Add("backuppaprobewedge.sdf");
                    break;
				case DeviceType.device_38dlp:
				case DeviceType.device_38dlp_rs232:
					nIndex = -1;//automatically say this is not a flash device of these devices
					break;
				case DeviceType.device_45mg:
					nIndex = -1;//automatically say this is not a flash device of these devices	
					break;
                default:                                    
                    nIndex = -1;
                    break;
            }

            // A null fiFlash throws here. An empty array leaves the count at 0, or -1 for types
            // without a list, which never equals a list of three or four.
            foreach (FileInfo file in fiFlash)
            {
                if (alSearchFor.Contains(file.Name.ToLower().Trim()))
                {
                    nIndex++;
                }
            }

			// The test is equality, not a minimum. EPOCH XT with all three backup files gives 3 ==
			// 3 and returns true, but with only backupdb.sdf and backupprobe.sdf it gives 2 and
			// returns false. A name matched twice, for example from files in two folders, pushes
			// the count past the list length and also returns false.
			return nIndex == alSearchFor.Count;
        }

		public static bool DeviceHasProbeLibrary( long iDevice)
		{
			return DeviceHasProbeLibrary( (DeviceType) iDevice);
		}

		/// <summary>
		/// True for the Windows CE group and the Epoch 4 group, which is every EPOCH type except LT
		/// COLOR, 600, 650 and 6LT.
		/// </summary>
		public static bool DeviceHasProbeLibrary( DeviceType eDevice )
		{
			bool bSupports = false;

			switch( eDevice )
			{
				case DeviceType.device_epochxt:    			
                case DeviceType.device_epochAFD_PA:  
                case DeviceType.device_epoch1000:	    
                case DeviceType.device_epoch1000i:    
				case DeviceType.device_epoch4:	
				case DeviceType.device_epoch4b:
				case DeviceType.device_epochlt:
				case DeviceType.device_epoch4plus: bSupports = true;					break;
					
			}

			return bSupports;
		}

		public static bool DeviceHasTransducerSetups( long iDevice)
		{
			return DeviceHasTransducerSetups( (DeviceType) iDevice);
		}

		/// <summary>
		/// Differs from DeviceHasSetups only in also including the two 35 RS232 types.
		/// </summary>
		public static bool DeviceHasTransducerSetups( DeviceType eDevice )
		{
			bool bSupports = false;

			switch( eDevice )
			{
                case DeviceType.device_37dlp:
                case DeviceType.device_38dlp:
                case DeviceType.device_45mg:
                case DeviceType.device_35:
                case DeviceType.device_35dl:
                case DeviceType.device_35dlhp:
                case DeviceType.device_25p:
                case DeviceType.device_25dlp:
				case DeviceType.device_25hpdlp:
                case DeviceType.device_25mmdlp:
				case DeviceType.device_25mxdlp:
				case DeviceType.device_35dl_rs232:
				case DeviceType.device_35dlhp_rs232:
				case DeviceType.device_38dlp_rs232: bSupports = true;				break;
			}

			return bSupports;
		}


		public static bool DeviceHasNotes( long iDevice )
		{
			return DeviceHasNotes( (DeviceType) iDevice );
		}

		/// <summary>
		/// Same set as DeviceHasComments; WaveformIsStandard uses the same set plus 45MG.
		/// </summary>
		public static bool DeviceHasNotes( DeviceType eDevice )
		{
			bool bSupports = false;

			switch( eDevice )
			{
				case DeviceType.device_36dlp:       
				case DeviceType.device_37dlp:       
				case DeviceType.device_38dlp:
				case DeviceType.device_25dlp:
				case DeviceType.device_25hpdlp:
				case DeviceType.device_25mmdlp:
				case DeviceType.device_25mxdlp:
				case DeviceType.device_38dlp_rs232: bSupports = true;				break;
			}

			return bSupports;
		}

		public static bool WaveformIsStandard(long iDevice)
		{
			return WaveformIsStandard((DeviceType)iDevice);
		}

		public static bool WaveformIsStandard(DeviceType eDevice)
		{
			bool bSupports = false;

			switch (eDevice)
			{
				case DeviceType.device_36dlp:
				case DeviceType.device_37dlp:
				case DeviceType.device_38dlp:
				case DeviceType.device_45mg:
				case DeviceType.device_25dlp:
				case DeviceType.device_25hpdlp:
				case DeviceType.device_25mmdlp:
				case DeviceType.device_25mxdlp:
				case DeviceType.device_38dlp_rs232: bSupports = true; ; break;
			}

			return bSupports;
		}

		public static bool DeviceHasSetups( long iDevice)
		{
			return DeviceHasSetups( (DeviceType) iDevice);
		}

		public static bool DeviceHasSetups( DeviceType eDevice )
		{
			// Includes every type of DeviceHasTransducerSetups except device_35dl_rs232 and
			// device_35dlhp_rs232.
			bool bSupports = false;

			switch( eDevice )
			{
                case DeviceType.device_37dlp:
                case DeviceType.device_38dlp:
                case DeviceType.device_45mg:
                case DeviceType.device_35:
                case DeviceType.device_35dl:
                case DeviceType.device_35dlhp:
                case DeviceType.device_25p:
                case DeviceType.device_25dlp:   
				case DeviceType.device_25hpdlp:
                case DeviceType.device_25mmdlp:
				case DeviceType.device_25mxdlp:
				case DeviceType.device_38dlp_rs232: bSupports = true;				break;

			}

			return bSupports;
		}

		public static bool DeviceHasDualSetups( long iDevice)
		{
			return DeviceHasDualSetups( (DeviceType) iDevice);
		}

		/// <summary>
		/// Limited to the two 38DL PLUS variants, the same set as Is38Device.
		/// </summary>
		public static bool DeviceHasDualSetups( DeviceType eDevice )
		{
			bool bSupports = false;

			switch( eDevice )
			{
				case DeviceType.device_38dlp:
				case DeviceType.device_38dlp_rs232: bSupports = true;				break;
			}

			return bSupports;
		}


		public static bool DeviceHasComments( long iDevice )
		{
			return DeviceHasComments( (DeviceType) iDevice );
		}

		public static bool DeviceHasComments( DeviceType eDevice )
		{
			bool bSupports = false;

			switch( eDevice )
			{
				case DeviceType.device_36dlp:     
				case DeviceType.device_37dlp:
				case DeviceType.device_38dlp:
				case DeviceType.device_25dlp:   
				case DeviceType.device_25hpdlp:
				case DeviceType.device_25mmdlp:
				case DeviceType.device_25mxdlp:
				case DeviceType.device_38dlp_rs232:	bSupports = true;			break;
			}

			return bSupports;
		}

		public static bool DeviceSupportsEraseProtection( long iDevice )
		{
			return DeviceSupportsEraseProtection( (DeviceType) iDevice );
		}

		public static bool DeviceSupportsEraseProtection( DeviceType eDevice )
		{
			// Starts true, so thickness gages and device_unknown support erase protection unless
			// listed. The false list is every EPOCH type plus MG2 and 27MG.
			bool bSupports = true;

			switch( eDevice  )
			{
                // instruments readings are not erased or saved on file system
				case DeviceType.device_epoch4b:      
				case DeviceType.device_epochlt:    	
				case DeviceType.device_epoch4plus:	
                case DeviceType.device_epoch4:		
				case DeviceType.device_epochxt:
				case DeviceType.device_epochAFD_PA:
				case DeviceType.device_epoch1000:
				case DeviceType.device_epoch1000i:
				case DeviceType.device_epochltcolor:
				case DeviceType.device_epoch600:
				case DeviceType.device_epoch650:
				case DeviceType.device_epoch6lt:
                case DeviceType.device_mg2:
                case DeviceType.device_27mg:
                                        bSupports = false;							break;
			}

			return bSupports;
		}

		public static bool IsCorrosionGage( long iDevice )
		{
			return IsCorrosionGage( (DeviceType) iDevice );
		}

		public static bool IsCorrosionGage( DeviceType eDevice )
		{
			// All seven listed types are thickness gages that IsGageViewSupportedThicknessGage
			// also accepts.
			bool bSupports = false;

			switch( eDevice )
			{
				case DeviceType.device_36dlp:			
				case DeviceType.device_37dlp:    
				case DeviceType.device_mg2:		
				case DeviceType.device_38dlp:		
				case DeviceType.device_45mg:		
				case DeviceType.device_27mg:		
				case DeviceType.device_38dlp_rs232:	bSupports = true;			break;
			}


			return bSupports;
		}


		public static bool IsMagnaMike( long iDevice )
		{
			return IsMagnaMike( (DeviceType) iDevice );
		}

		public static bool IsMagnaMike( DeviceType eDevice )
		{
			// True only for 25DL, 25HPDL and 8000, the types that FTPTarget assigns to
			// tgtDatalogger by an explicit case.
			bool bSupports = false;

			switch( eDevice )
			{
                case DeviceType.device_25dl:		
				case DeviceType.device_25dlhp:		
				case DeviceType.device_8000:        bSupports = true;			break;
			}


			return bSupports;
		}


		public static bool DeviceHasCustomLanguage( long iDevice )
		{
			return DeviceHasCustomLanguage( (DeviceType) iDevice );
		}

		public static bool DeviceHasCustomLanguage( DeviceType eDevice )
		{
			// Covers MG2, 27MG and the three 35 types that CommType lists as USB, but not the 35
			// RS232 variants.
			bool bSupports = false;

			switch( eDevice )
			{
				case DeviceType.device_mg2:
				case DeviceType.device_27mg:
				case DeviceType.device_35:
				case DeviceType.device_35dl:
				case DeviceType.device_35dlhp:		bSupports = true;			break;
			}


			return bSupports;
		}

		/// <summary>
		/// Returns the Thickness Gages supported by Gageview.
		/// </summary>
		public static ArrayList GetGageViewSupportedThicknessGageList()
		{
			ArrayList alGagesSupported = new ArrayList();

			// Enum.GetValues returns the members in ascending order of their underlying values, so
			// the list follows the enum's numeric order. A new ArrayList of boxed DeviceType
			// values is built on each call.
			foreach (DeviceType dt in Enum.GetValues(typeof(DeviceType)))
			{
				if (IsGageViewSupportedThicknessGage(dt))
				{
					alGagesSupported.Add(dt);
				}
			}

			return alGagesSupported;
		}

		/// <summary>
		/// Returns the Flaw Detectors supported by Gageview.
		/// </summary>
		public static ArrayList GetGageViewSupportedFlawDetectorList()
		{
			ArrayList alGagesSupported = new ArrayList();

			foreach (DeviceType dt in Enum.GetValues(typeof(DeviceType)))
			{
				// Filters only on IsFlawDetector, so every EPOCH type and device_unknown are
				// returned; no separate GageView support test is applied to flaw detectors.
				if (IsFlawDetector(dt))
				{
					alGagesSupported.Add(dt);
				}
			}

			return alGagesSupported;
		}

		// Device FTP target and class mapper
		public static GageFtpClassTypes FTPTarget( long iDevice )
		{
			return FTPTarget( (DeviceType) iDevice );
		}

		public static GageFtpClassTypes FTPTarget( DeviceType eDevice )
		{
			// Starts at tgtDatalogger, so 26XTDL, 26DL PLUS, device_unknown and any unlisted value
			// end up there through their empty cases or the default.
			GageFtpClassTypes	eTgt		= GageFtpClassTypes.tgtDatalogger;

			switch( eDevice )
			{
				case DeviceType.device_25dl:
                case DeviceType.device_25dlhp:
                case DeviceType.device_8000:        eTgt = GageFtpClassTypes.tgtDatalogger;	        break;
                case DeviceType.device_25dlrr:      eTgt = GageFtpClassTypes.tgtDatalogger2;        break;
				case DeviceType.device_26xtdl:
				case DeviceType.device_26dlplus:                                        break;

				case DeviceType.device_35:
				case DeviceType.device_35dl:
				case DeviceType.device_35dlhp:
				case DeviceType.device_25p:
                case DeviceType.device_25dlp:   
				case DeviceType.device_25hpdlp:
                case DeviceType.device_25mmdlp:
				case DeviceType.device_25mxdlp:
				case DeviceType.device_35dl_rs232:	
				// All 25 PLUS variants and every 35 type share tgt25DLPlus, matching class letter
				// C in FTPClass.
				case DeviceType.device_35dlhp_rs232:    eTgt = GageFtpClassTypes.tgt25DLPlus;		break;
				case DeviceType.device_36dlp:           eTgt = GageFtpClassTypes.tgt36DLPlus;		break;
				case DeviceType.device_37dlp:
                case DeviceType.device_mg2:
                case DeviceType.device_27mg:            eTgt = GageFtpClassTypes.tgt37DLPlus;		break;
                case DeviceType.device_38dlp:
                case DeviceType.device_38dlp_rs232:     eTgt = GageFtpClassTypes.tgt38DLPlus;		break;
				case DeviceType.device_45mg:			eTgt = GageFtpClassTypes.tgt45DLPlus;		break;
				case DeviceType.device_8500:            eTgt = GageFtpClassTypes.tgt8500;		    break;

				case DeviceType.device_epochxt:
                case DeviceType.device_epochAFD_PA:
                case DeviceType.device_epoch1000:
                case DeviceType.device_epoch1000i:	    eTgt = GageFtpClassTypes.tgtEpochCe;	    break;
                                                
				case DeviceType.device_epoch4:
				case DeviceType.device_epoch4plus:
				case DeviceType.device_epochlt:
				case DeviceType.device_epoch4b:         eTgt = GageFtpClassTypes.tgtEpoch4Xml;      break;
                                                
				case DeviceType.device_epochltcolor:
				case DeviceType.device_epoch600:
				case DeviceType.device_epoch650:
				case DeviceType.device_epoch6lt:		eTgt = GageFtpClassTypes.tgtEpochCompact;	break;

				case DeviceType.device_unknown:                                         break;
			}

			return eTgt;
		}

		public static GageFtpClassTypes FTPTarget( string strClass )
		{
			GageFtpClassTypes	eTgt		= GageFtpClassTypes.tgtDatalogger;
			// Maps the one-letter class code from element 0 of FTPClass back to a target. The
			// input is upper-cased and trimmed, so " c " gives tgt25DLPlus, while an unmatched
			// code keeps tgtDatalogger. A null strClass throws.
			string				strUpper	= strClass.ToUpper().Trim();

			switch( strUpper )
			{
				case "A":   eTgt	= GageFtpClassTypes.tgt36DLPlus;		break;
				case "B":   eTgt	= GageFtpClassTypes.tgt37DLPlus;		break;
				case "C":   eTgt	= GageFtpClassTypes.tgt25DLPlus;		break;
				case "D":   eTgt	= GageFtpClassTypes.tgtEpochCompact;	break;
				case "E":   eTgt	= GageFtpClassTypes.tgt38DLPlus;		break;
                case "-":   eTgt    = GageFtpClassTypes.tgt8500;            break;
			}

			return eTgt;
		}

		public static string[] FTPClass( long iDevice )
		{
			return FTPClass( (DeviceType) iDevice );
		}

		public static string[] FTPClass( DeviceType eDevice )
		{
			// Element 0 is the class letter, element 1 stays empty in every case here, and element
			// 2 is filled from GetDeviceName. Types without a case keep letter B, which
			// FTPTarget(string) resolves to tgt37DLPlus.
			string[] strFTPClass = new[] {"B","",""};

			switch( eDevice )
			{
				case DeviceType.device_36dlp:           strFTPClass[0] = "A";			break;
				case DeviceType.device_37dlp:
                case DeviceType.device_mg2:
				case DeviceType.device_27mg:	        strFTPClass[0] = "B";			break;
				case DeviceType.device_38dlp:
				case DeviceType.device_45mg:
				case DeviceType.device_38dlp_rs232:		strFTPClass[0] = "E";			break;
                case DeviceType.device_35:
                case DeviceType.device_35dl:
                case DeviceType.device_35dlhp:
				case DeviceType.device_35dl_rs232:
				case DeviceType.device_35dlhp_rs232:
                case DeviceType.device_25p:  
                case DeviceType.device_25dlp:  
				case DeviceType.device_25hpdlp:
                case DeviceType.device_25mmdlp:
				case DeviceType.device_25mxdlp:			strFTPClass[0] = "C";			break;
                case DeviceType.device_epochltcolor:
				case DeviceType.device_epoch600:
				case DeviceType.device_epoch650:
				case DeviceType.device_epoch6lt:		strFTPClass[0] = "D";			break;
                case DeviceType.device_8500:			strFTPClass[0] = "-";			break;
			}

			// Filled after the switch so it applies to every type. For example, device_25mxdlp
			// gives {"C", "", "25MX PLUS"} and device_38dlp gives {"E", "", "38DL PLUS"}.
			strFTPClass[2] = GetDeviceName(eDevice);

			return strFTPClass;
		}       


		public static int GetFileNameMaxLength( long iDevice )
		{
			return GetFileNameMaxLength( (DeviceType) iDevice );
		}

		public static int GetFileNameMaxLength( DeviceType eDevice )
		{
			// 8 is the limit for every type not listed; only 37DL PLUS, both 38DL PLUS variants
			// and 45MG allow 32.
			int nNameMax = 8;

			switch( eDevice )
			{
				case DeviceType.device_37dlp:
                case DeviceType.device_38dlp:
                case DeviceType.device_45mg:
				case DeviceType.device_38dlp_rs232:		nNameMax = 32;	break;
			}

			return nNameMax;
		}

		public static int GetTransducerNameMaxLength( long iDevice )
		{
			return GetTransducerNameMaxLength( (DeviceType) iDevice );
		}

		public static int GetTransducerNameMaxLength( DeviceType eDevice )
		{
			// Uses three tiers. The 37, 38 and 45 models and the 25 PLUS variants other than
			// 25PLUS get 16, the four 35DL and 35HPDL types get 12, and everything else, including
			// device_35, gets 10.
			int nLength = 10;

			switch( eDevice )
			{
                case DeviceType.device_37dlp:
                case DeviceType.device_38dlp:
                case DeviceType.device_45mg:
                case DeviceType.device_25dlp:
                case DeviceType.device_25hpdlp:
                case DeviceType.device_25mmdlp:
				case DeviceType.device_25mxdlp:
				case DeviceType.device_38dlp_rs232:			nLength = 16;	break;

                case DeviceType.device_35dl:
				case DeviceType.device_35dlhp:
				case DeviceType.device_35dl_rs232:
				case DeviceType.device_35dlhp_rs232:		nLength = 12;	break;
			}

			return nLength;
		}

		public static int GetMaximumIDLength( long iDevice )
		{
			return GetMaximumIDLength( (DeviceType) iDevice );
		}

		public static int GetMaximumIDLength( DeviceType eDevice )
		{
			// 16 unless listed. The Windows CE group and the 37/38/45 group are separate cases
			// that both set 20.
			int nLength = 16;

			switch( eDevice )
			{
				case DeviceType.device_mg2:
				case DeviceType.device_27mg:
                case DeviceType.device_35dl:
                case DeviceType.device_35dlhp:							   
                                        nLength = 10;	break;
                case DeviceType.device_epochxt:
                case DeviceType.device_epochAFD_PA:
                case DeviceType.device_epoch1000:
                case DeviceType.device_epoch1000i:
								        nLength = 20;	break;
                case DeviceType.device_37dlp:
                case DeviceType.device_38dlp:
                case DeviceType.device_45mg:
				case DeviceType.device_38dlp_rs232:
                                        nLength = 20;       break;
			}

			return nLength;
		}

		public static int GetMaximumIDCount( long iDevice)
		{
			return GetMaximumIDCount( (DeviceType) iDevice );
		}

		public static int GetMaximumIDCount( DeviceType eDevice )
		{
			// 8000 is the fallback for unlisted types, such as 25DL, 26XTDL, the compact EPOCH
			// models and device_unknown.
			int nCount = 8000;

			switch( eDevice )
			{
				case DeviceType.device_epoch4:
				case DeviceType.device_epoch4plus:
				case DeviceType.device_epochlt:
				case DeviceType.device_epoch4b:
				case DeviceType.device_epochxt:
                case DeviceType.device_epochAFD_PA:
                case DeviceType.device_epoch1000:
                case DeviceType.device_epoch1000i:
                    nCount = 100000;
                    break;
    	
				case DeviceType.device_mg2:
				case DeviceType.device_27mg:
                case DeviceType.device_35dl:
                case DeviceType.device_35dlhp:
                    nCount = 32000; break;

                case DeviceType.device_25dlp:
                case DeviceType.device_25hpdlp:
				case DeviceType.device_25mmdlp:
				case DeviceType.device_25mxdlp:
                    nCount = 54000; break;

				case DeviceType.device_36dlp:		
                    nCount = 95000; break;

                case DeviceType.device_37dlp:
                case DeviceType.device_38dlp:
                case DeviceType.device_45mg:
				case DeviceType.device_38dlp_rs232: 	
                    nCount = 60000; break;

				case DeviceType.device_8500:
                    nCount = 12000; break;
			}

			return nCount;
		}

		//--- CUSTOM MESSAGE LIMITS
		/// <summary>
		/// Maximum number of points allowed for any column in the custom message.
		/// </summary>
		static public int GetMaximumCustomPoints(int iDevice)
		{
			return GetMaximumCustomPoints( (DeviceType) iDevice);
		}

		static public int GetMaximumCustomPoints(DeviceType eDevice)
		{
			// The device is ignored; every type, known or not, gets 20.
			return 20;
		}

		//--- INSTRUMENT SETTINGS LIMITS
		/// <summary>
		/// Maximum number of elevations supported by an instrument for recording data.
		/// </summary>
		public static int GetMaximumElevations(int iDev)
		{
			return GetMaximumElevations((DeviceType)iDev);
		}

		public static int GetMaximumElevations(DeviceType eDevice)
		{
			// 36DL PLUS is the only type limited to 20; all others, including device_unknown, get
			// 200.
			return eDevice == DeviceType.device_36dlp ? 20 : 200;
		}

		/// <summary>
		/// Return the baud rate of the nominated device.  If the device can not be determined
		/// it will return the baud rate of 19200
		/// </summary>
		public static int GetDefaultBaudRate(string device)
		{
			int iBaudDefault = 19200;
			// Takes a name rather than a DeviceType and resolves it through GetDeviceType, so its
			// trimming and case rules apply. "25DL" gives 9600, " EPOCH 4 " is trimmed and gives
			// 38400, and "epoch 4" becomes device_unknown and gets 19200. A null name throws
			// inside GetDeviceType.
			DeviceType iDev = GetDeviceType(device);

			switch (iDev)
			{
				case (DeviceType.device_epochltcolor):
                case (DeviceType.device_epoch600):
				case (DeviceType.device_epoch650):
				case (DeviceType.device_epoch6lt):
					iBaudDefault = 19200;
					break;

				case (DeviceType.device_25dl):    
				case (DeviceType.device_25dlhp):  
				case (DeviceType.device_25dlrr):
                case (DeviceType.device_26xtdl):        
				case (DeviceType.device_26dlplus):			iBaudDefault = 9600;	break;

				case (DeviceType.device_36dlp):			
				case (DeviceType.device_37dlp):		
				case (DeviceType.device_25p):			
				case (DeviceType.device_25dlp):			
				case (DeviceType.device_25hpdlp):		
				case (DeviceType.device_25mmdlp):    	
				case (DeviceType.device_25mxdlp):	
                case (DeviceType.device_8500):      
				case (DeviceType.device_35dl_rs232):	
				case (DeviceType.device_35dlhp_rs232):  
				case (DeviceType.device_38dlp_rs232):		iBaudDefault = 19200;   break;

				case (DeviceType.device_8000):              iBaudDefault = 1200;    break;

				case (DeviceType.device_epochlt):         
				case (DeviceType.device_epoch4plus):
				case (DeviceType.device_epochxt):          
				case (DeviceType.device_epochAFD_PA):        
                case (DeviceType.device_epoch1000):	        
                case (DeviceType.device_epoch1000i):	    
				case (DeviceType.device_mg2):
				case (DeviceType.device_38dlp):
				case (DeviceType.device_45mg):	
				case (DeviceType.device_27mg):	
				case (DeviceType.device_35):	
				case (DeviceType.device_35dl):	
				// These cases only break, so they keep the initial 19200, the same value as the
				// default branch.
				case (DeviceType.device_35dlhp):		break;

				case (DeviceType.device_epoch4b):	
				case (DeviceType.device_epoch4):			iBaudDefault = 38400;	break;

				default:									iBaudDefault = 19200;	break;
			}

			return iBaudDefault;
		}




		public static bool DeviceSupportsUSBAndRS232(long iDevice)
		{
			return DeviceSupportsUSBAndRS232((DeviceType)iDevice);
		}

		public static bool DeviceSupportsUSBAndRS232(DeviceType eDevice)
		{
			// True for the four compact EPOCH models, which CommType lists under RS232.
			bool bSupports = false;

			switch (eDevice)
			{
				case DeviceType.device_epochltcolor:
				case DeviceType.device_epoch600:
				case DeviceType.device_epoch650:
				case DeviceType.device_epoch6lt: bSupports = true; break;

			}

			return bSupports;
		}

		public static DeviceCommType CommType(long iDevice)
		{
			return CommType((DeviceType)iDevice);
		}

		public static DeviceCommType CommType(DeviceType eDevice)
		{
			// UNKNOWN is returned for device_unknown and any unlisted value.
			// SetupDirectoryReadWaitTime treats it like ASYNC and leaves its 500 default.
			DeviceCommType deviceCommType = DeviceCommType.UNKNOWN;

			switch (eDevice)
			{
				case DeviceType.device_epoch4:
				case DeviceType.device_epoch4b:
				case DeviceType.device_epochltcolor:
				case DeviceType.device_epoch600:
				case DeviceType.device_epoch650:
				case DeviceType.device_epoch6lt:
				case DeviceType.device_36dlp:
				case DeviceType.device_37dlp:
				case DeviceType.device_25p:
				case DeviceType.device_25dlp:
				case DeviceType.device_25hpdlp:
				case DeviceType.device_25mmdlp:
				case DeviceType.device_25mxdlp:
				case DeviceType.device_8500:
				case DeviceType.device_35dl_rs232:
				case DeviceType.device_35dlhp_rs232:
				case DeviceType.device_38dlp_rs232:
				case DeviceType.device_25dl:
				case DeviceType.device_25dlhp:
				case DeviceType.device_25dlrr:
				case DeviceType.device_26xtdl:
				case DeviceType.device_26dlplus:
				// Epoch 4 and 4B and the compact EPOCH models are RS232 here, while EPOCH LT and
				// 4Plus fall in the USB group below.
				case DeviceType.device_8000: deviceCommType = DeviceCommType.RS232;		break;

				case DeviceType.device_epoch4plus:
				case DeviceType.device_epochlt:
				case DeviceType.device_mg2:
				case DeviceType.device_38dlp:
				case DeviceType.device_45mg:
				case DeviceType.device_27mg:
				case DeviceType.device_35:
				case DeviceType.device_35dl:
				case DeviceType.device_35dlhp: deviceCommType = DeviceCommType.USB;		break;

				case DeviceType.device_epochxt:			
				case DeviceType.device_epochAFD_PA:		
				case DeviceType.device_epoch1000i:			
				case DeviceType.device_epoch1000: deviceCommType = DeviceCommType.ASYNC;	break;

			}

			return deviceCommType;
		}


		public static int DirectoryReadWaitTime( DeviceType eDevice )
		{
			// 500 for all types except 38DL PLUS and 45MG, which get 100; the RS232 38DL PLUS
			// variant keeps 500.
			int nTime = 500;


			switch( eDevice )
			{
				case DeviceType.device_38dlp:
				case DeviceType.device_45mg:           nTime = 100;	break;
			}

			return nTime;
		}

			/// <summary>
		/// This is the time added to the timeout of a communication and is 
		/// mostly a function of how long the calling thread will wait before	
		/// giving up. The asynchronous classes can spend a short or very long
		/// time processing bytes so they understandably require a longer wait time
		/// then the FT232R interface
		/// </summary>
		public static int CommOpenWaitTime( long iDevice )
		{
			return CommOpenWaitTime( (DeviceType) iDevice );
		}

		public static int CommOpenWaitTime( DeviceType eDevice )
		{
			// 50 by default and 5 for the Windows CE group; the same four types get 5 retries
			// instead of 20 in CommOpenRetries.
			int nTime = 50;

			switch( eDevice )
			{
				case DeviceType.device_epochxt:
				case DeviceType.device_epochAFD_PA:
                case DeviceType.device_epoch1000:	
                case DeviceType.device_epoch1000i:			nTime = 5;	break;
			}

			return nTime;
		}


		public static int SetupDirectoryReadWaitTime(DeviceType eDevice)
		{
			int iWaitTime = 500;
			// The wait depends on the link type first. RS232 types get 50; USB types get 500, or
			// 2000 for 45MG and 38DL PLUS; ASYNC and UNKNOWN types keep 500. For example, 25DL
			// PLUS is RS232 and gives 50, 45MG is USB and gives 2000, and EPOCH XT is ASYNC and
			// gives 500.
			DeviceCommType dct = CommType(eDevice);

			if (dct == DeviceCommType.RS232)
			{
				iWaitTime = 50;
			}
			else if (dct == DeviceCommType.USB)
			{
				switch (eDevice)
				{
					case DeviceType.device_37dlp:			
					case DeviceType.device_45mg:			
					case DeviceType.device_38dlp: iWaitTime = 2000; break;		// Bug fix#1641
				}
			}

			return iWaitTime;
		}

		public static bool DeviceSupportsCriteriaRead(DeviceType eDevice)
		{
			// Only 38DL PLUS and 45MG return true; the RS232 38DL PLUS variant returns false.
			bool bSupports = false;

			switch (eDevice)
			{
				case DeviceType.device_45mg:			
				case DeviceType.device_38dlp: bSupports = true; break;		// bug 846
			}

			return bSupports;
		}

		public static bool SupportsFileCreate( long iDeviceType )
		{
			return SupportsFileCreate( (DeviceType) iDeviceType );
		}

		public static bool SupportsFileCreate( DeviceType eDevice )
		{
			// Unlike DeviceSupportsCriteriaRead, this also accepts device_38dlp_rs232.
			bool bSupports = false;

			switch( eDevice )
			{
                case DeviceType.device_45mg:
                case DeviceType.device_38dlp_rs232:
				case DeviceType.device_38dlp:			bSupports = true; break;		// bug 856
			}

			return bSupports;
		}

		public static int CommOpenRetries( long iDevice )
		{
			return CommOpenRetries( (DeviceType) iDevice );
		}

		public static int CommOpenRetries( DeviceType eDevice )
		{
			int nRetryCount = 20;


			switch( eDevice )
			{
				case DeviceType.device_epochxt:
                case DeviceType.device_epochAFD_PA:
                case DeviceType.device_epoch1000:	
                case DeviceType.device_epoch1000i:			nRetryCount = 5;	break;

			}

			return nRetryCount;
		}

		public static int SetupReadWaitTime(DeviceType eDevice)
		{
			// Every type gets 250, because the listed cases assign the same value as the
			// initializer.
			int nWaitTime = 250;

			switch (eDevice)
			{
				case DeviceType.device_37dlp:			
				case DeviceType.device_45mg:			
				case DeviceType.device_38dlp:			nWaitTime = 250;			break;
			}

			return nWaitTime;
		}

		public static int TransducerListReadWaitTime(DeviceType eDevice)
		{
			// 100 by default and 10 for 38DL PLUS and 45MG.
			int nWaitTime = 100;

			switch (eDevice)
			{
				case DeviceType.device_45mg:			
				case DeviceType.device_38dlp:				nWaitTime = 10;				break;
			}

			return nWaitTime;
		}

		public static bool Is38Device( long iDevice )
		{
			return Is38Device((DeviceType) iDevice);
		}

		public static bool Is38Device( DeviceType eDeviceType )
		{
			bool bIs38 = false;

			switch( eDeviceType )
			{
				case DeviceType.device_38dlp:
				case DeviceType.device_38dlp_rs232:		bIs38 = true;		break;

			}

			return bIs38;
		}

		public static bool Is25Device( DeviceType eDeviceType )
		{
			// Covers 25PLUS and the four 25 PLUS variants, not 25DL, 25HPDL or 25DLRR.
			bool bIs25 = false;

			switch( eDeviceType )
			{
                case DeviceType.device_25dlp:
                case DeviceType.device_25hpdlp:
				case DeviceType.device_25mmdlp:
				case DeviceType.device_25mxdlp:
				case DeviceType.device_25p:	 bIs25 = true;		break;
			}

			return bIs25;
		}

		public static bool Is35Device( DeviceType eDeviceType )
		{
			// The HP models are left out here; Is35HPDevice covers them.
			bool bIs35 = false;

			switch( eDeviceType )
			{
                case DeviceType.device_35:
                case DeviceType.device_35dl:
				case DeviceType.device_35dl_rs232:    bIs35 = true;		break;
			}

			return bIs35;
		}

		public static bool Is45Device( DeviceType eDeviceType )
		{
			bool bIs45 = false;

			switch( eDeviceType )
			{
				case DeviceType.device_45mg:	 bIs45 = true;		break;
			}

			return bIs45;
		}

		public static bool Is35HPDevice( DeviceType eDeviceType )
		{
			bool bIs35HP = false;

			switch( eDeviceType )
			{
				case DeviceType.device_35dlhp:
				case DeviceType.device_35dlhp_rs232:	bIs35HP = true;	break;
			}

			return bIs35HP;
		}

		public static int FileWriteLineWaitTime( DeviceType eDevice )
		{
			// The compact check runs first, which gives the compact EPOCH models and
			// device_unknown 20. Among the other types, only the three 38/45 cases get a wait;
			// everything else, including the Epoch 4 and Windows CE groups, gets 0.
			int nWaitTime = 0;

            if (IsCompactFlawDetector(eDevice))
            {
                nWaitTime = 20;
            }
            else
            {
                switch (eDevice)
                {
                    case DeviceType.device_45mg:
                    case DeviceType.device_38dlp:		nWaitTime = 5;		break;
                    // The RS232 38DL PLUS waits 50, ten times the value for the USB 38DL PLUS.
                    case DeviceType.device_38dlp_rs232:	nWaitTime = 50;		break;
                }
            }

			return nWaitTime;
		}
	}
}
