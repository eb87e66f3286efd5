/*
 * Reads personal folder files (PST and OST) with libpff and turns their folders and items into
 * rows for the program's tree, grid and export writer. GetFolderListFromOST opens the file into a
 * static handle and builds the folder tree, recursing through GetSubfoldersValuesOST.
 * GetFolderMessagesOST steps through one folder's messages, and GetEmailMessagesFromFolderOST
 * reads each one's properties, attachments and type details into ClsData tables. In export mode
 * each row then passes trial, filter and type checks before GetWriteDataNoRedmpOST fetches the
 * body for the writer. Per-message state, such as the charset, GUID suffix and parameter table,
 * lives in static ClsData fields reset before each message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Diagnostics;
using System.Windows.Forms;

namespace ObleZo
{
    //Api wrapper class.
    public class OstToPst
    {
        /// <summary>
        /// Handle of the file opened by GetFolderListFromOST. It stays open for the later
        /// per-folder reads.
        /// </summary>
        static IntPtr _PFFHandler=IntPtr.Zero;

        /// <summary>
        /// Starts as zero. GetFolderListFromOST sets it to each top-level folder handle in turn, so
        /// after that call it holds the last top-level folder visited.
        /// </summary>
        protected static IntPtr _ItemHandler= IntPtr.Zero; 
        
        #region libpff type declarations
        /// <summary>
        /// These values are passed as the Whence integer of AttachmentSeekOffset. SaveContentsOST
        /// uses SetOffset with offset 0 to rewind an attachment before it copies the data.
        /// </summary>
        public enum SeekStyle { SetOffset = 0, FromCurrent = 1, FromEnd = 2 }
        public enum Importance { Low = 0, Normal = 1, High = 2 }
        /// <summary>
        /// Low is -1, which is what GetPriority yields when the stored 32-bit value is 0xFFFFFFFF.
        /// The unsigned-to-signed cast in the default unchecked context keeps the bits, so that
        /// value becomes -1.
        /// </summary>
        public enum Priority { Low = -1, Normal = 0, High = 1 }
        public enum AttachmentType { Undefined = 0, Data = 100, Item = 105, Reference = 114 };
        /// <summary>
        /// GetBodyOST reports its chosen body through this enum. These numbers are also the
        /// integers that GetBodyType returns.
        /// </summary>
        public enum BodyType { PlainText = 0, RTF = 1, HTML = 2 };    

        /// <summary>
        /// GetErrorsFromIntPtr copies this from native memory with Marshal.PtrToStructure, using
        /// the default sequential layout. The field order and sizes must stay in step with the
        /// native error layout, because moving or resizing one field shifts every field after it.
        /// </summary>
        public struct ErrorStruct
        {
            public int domain;
            public int code;
            public int number_of_messages;
            /// <summary>
            /// Both arrays hold number_of_messages entries. GetErrorsFromIntPtr reads entry i of
            /// each one at byte offset i times IntPtr.Size.
            /// </summary>
            public IntPtr messages_string_array;
            public IntPtr sizes_uint_array;
        }

        #endregion libpff type declarations

        #region libpff function declarations          
        [DllImport("libpff.dll", EntryPoint = "libpff_get_version")]
        public static extern string GetVersion();

        /// <summary>
        /// CharSet.Unicode sends the path as UTF-16, which the _wide entry points expect. Like most
        /// calls in this class, it returns 1 for success and -1 for failure, and gives details
        /// through ErrorMessage.
        /// </summary>
        [DllImport("libpff.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "libpff_check_file_signature_wide")]        
        public static extern int CheckFileSignature(String FilePath, out IntPtr ErrorMessage);

        /// <summary>
        /// Creates the native file object in F. This must run before OpenFile, which works only on
        /// a handle made here; GetFolderListFromOST calls them in that order.
        /// </summary>
        [DllImport("libpff.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "libpff_file_initialize")]
        public static extern int Initialize(out IntPtr F, out IntPtr ErrorMessage);

        /// <summary>
        /// AccessFlags goes straight to libpff, and GetFolderListFromOST passes 1. The path uses
        /// the same wide-string marshalling as the signature check.
        /// </summary>
        [DllImport("libpff.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "libpff_file_open_wide")]
        public static extern int OpenFile(IntPtr F, String FilePath, int AccessFlags, out IntPtr ErrorMessage);

        [DllImport("libpff.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "libpff_file_close")]
        public static extern int CloseFile(IntPtr F, out IntPtr ErrorMessage);

        [DllImport("libpff.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "libpff_file_free")]
        public static extern int FreeFile(IntPtr F, out IntPtr ErrorMessage);

        [DllImport("libpff.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "libpff_file_is_corrupted")]
        public static extern int IsCorrupted(IntPtr F, out IntPtr ErrorMessage);

        [DllImport("libpff.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "libpff_file_recover_items")]
        public static extern int RecoverDeletedItems(IntPtr F, UInt32 RecoveryFlags, out IntPtr ErrorMessage);

        [DllImport("libpff.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "libpff_file_get_content_type")]
        public static extern int GetFileType(IntPtr F, out UInt32 FileType, out IntPtr ErrorMessage);

        [DllImport("libpff.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "libpff_file_get_type")]
        public static extern int GetArchitecture(IntPtr F, out UInt32 Width, out IntPtr ErrorMessage);

        [DllImport("libpff.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "libpff_file_get_encryption_type")]
        public static extern int GetEncryptionType(IntPtr F, out UInt32 EncryptionType, out IntPtr ErrorMessage);

        [DllImport("libpff.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "libpff_file_get_ascii_codepage")]
        public static extern int GetCodepage(IntPtr F, out int Codepage, out IntPtr ErrorMessage);

        [DllImport("libpff.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "libpff_file_get_number_of_orphan_items")]
        public static extern int GetNumberOfOrphanItems(IntPtr F, out int NumberOfOrphanItems, out IntPtr ErrorMessage);

        [DllImport("libpff.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "libpff_file_get_number_of_recovered_items")]
        public static extern int GetNumberOfRecoveredItems(IntPtr F, out int NumberOfRecoveredItems, out IntPtr ErrorMessage);

        /// <summary>
        /// The subfolders of the root folder become the top-level nodes that GetFolderListFromOST
        /// adds under the file's own root node.
        /// </summary>
        [DllImport("libpff.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "libpff_file_get_root_folder")]
        public static extern int GetRootFolder(IntPtr F, out IntPtr RootFolder, out IntPtr ErrorMessage);

        [DllImport("libpff.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "libpff_file_get_message_store")]
        public static extern int GetMessageStore(IntPtr F, out IntPtr MessageStore, out IntPtr ErrorMessage);

        [DllImport("libpff.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "libpff_file_get_root_item")]
        public static extern int GetRootItem(IntPtr F, out IntPtr RootItem, out IntPtr ErrorMessage);

        [DllImport("libpff.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "libpff_file_get_item_by_identifier")]
        public static extern int GetItemByIdentifier(IntPtr F, UInt32 Identifier, out IntPtr Item, out IntPtr ErrorMessage);

        [DllImport("libpff.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "libpff_file_get_orphan_item")]
        public static extern int GetOrphanItem(IntPtr F, int OrphanItemIndex, out IntPtr Item, out IntPtr ErrorMessage);

        [DllImport("libpff.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "libpff_file_get_recovered_item")]
        public static extern int GetRecoveredItem(IntPtr F, int RecoveredItemIndex, out IntPtr Item, out IntPtr ErrorMessage);

        /// <summary>
        /// Subfolder indexes run from 0 to the count minus 1. Both tree builders loop over exactly
        /// that range and pass each index to GetSubfolder.
        /// </summary>
        [DllImport("libpff.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "libpff_folder_get_number_of_sub_folders")]
        public static extern int GetNumberOfSubfolders(IntPtr F, out int NumberOfSubfolders, out IntPtr ErrorMessage);

        [DllImport("libpff.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "libpff_folder_get_sub_folder")]
        public static extern int GetSubfolder(IntPtr F, int SubfolderIndex, out IntPtr Subfolder, out IntPtr ErrorMessage);
 
        /// <summary>
        /// This count is the upper bound for GetSubmessage indexes. GetFolderMessagesOST walks them
        /// from 0 upward, one message at a time.
        /// </summary>
        [DllImport("libpff.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "libpff_folder_get_number_of_sub_messages")]
        public static extern int GetNumberOfSubmessages(IntPtr F, out int NumberOfSubmessages, out IntPtr ErrorMessage);
        
        [DllImport("libpff.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "libpff_folder_get_sub_message")]
        public static extern int GetSubmessage(IntPtr F, int SubmessageIndex, out IntPtr Submessage, out IntPtr ErrorMessage);
        
        [DllImport("libpff.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "libpff_folder_get_type")]
        public static extern int GetFolderType(IntPtr F, out UInt32 FolderType, out IntPtr ErrorMessage);
        
        /// <summary>
        /// GetFolderMessagesOST passes the type read here to RetrieveMailTypeOST. That method picks
        /// the message class and the category that decide how the item is read and exported.
        /// </summary>
        [DllImport("libpff.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "libpff_item_get_type")]
        public static extern int GetItemType(IntPtr I, out UInt32 ItemType, out IntPtr ErrorMessage);

        /// <summary>
        /// The handle is passed by reference, which marshals as a pointer to the caller's variable.
        /// The native free can therefore update the caller's handle.
        /// </summary>
        [DllImport("libpff.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "libpff_item_free")]
        public static extern int FreeItem(ref IntPtr I, out IntPtr ErrorMessage);
        
        [DllImport("libpff.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "libpff_item_get_identifier")]
        public static extern int GetIdentifier(IntPtr I, out UInt32 Identifier, out IntPtr ErrorMessage);
        
        [DllImport("libpff.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "libpff_item_get_number_of_entries")]
        public static extern int GetNumberOfEntries(IntPtr I, out UInt32 NumberOfEntries, out IntPtr ErrorMessage);
        
        [DllImport("libpff.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "libpff_item_get_number_of_sets")]
        public static extern int GetNumberOfSets(IntPtr I, out UInt32 NumberOfSets, out IntPtr ErrorMessage);
        
        [DllImport("libpff.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "libpff_item_get_number_of_sub_items")]
        public static extern int GetNumberOfSubitems(IntPtr I, out UInt32 NumberOfSubitems, out IntPtr ErrorMessage);
        
        [DllImport("libpff.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "libpff_item_get_sub_item")]
        public static extern int GetSubitem(IntPtr I, int SubitemIndex, out IntPtr Subitem, out IntPtr ErrorMessage);
        
        [DllImport("libpff.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "libpff_item_get_value_type")]
        public static extern int GetItemValueType(IntPtr I, int ItemIndex, UInt32 EntryType, out IntPtr ValueType, UInt32 Flags, out IntPtr ErrorMessage);

        [DllImport("libpff.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "libpff_item_get_sub_item")]
        public static extern int GetItemValueType(IntPtr I, int ItemIndex, int SubitemIndex, out IntPtr Subitem, out IntPtr ErrorMessage);

        /// <summary>
        /// Returns the size in UTF-8 bytes of a string entry. GetMapiStringValueOST uses it to size
        /// the buffer before it calls GetStringEntry with the same set index and entry type.
        /// </summary>
        [DllImport("libpff.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "libpff_item_get_entry_value_utf8_string_size")]
        public static extern int GetStringEntrySize(IntPtr I, int SetIndex, UInt32 EntryType, out UIntPtr StringSize, UInt32 Flags, out IntPtr ErrorMessage);
        
        /// <summary>
        /// Value must point to at least StringSize writable bytes. GetMapiStringValueOST pins a
        /// managed array of exactly that size and passes the same size value back.
        /// </summary>
        [DllImport("libpff.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "libpff_item_get_entry_value_utf8_string")]
        public static extern int GetStringEntry(IntPtr I, int SetIndex, UInt32 EntryType, IntPtr Value, UIntPtr StringSize, UInt32 Flags, out IntPtr ErrorMessage);
        
        [DllImport("libpff.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "libpff_item_get_entry_value_boolean")]
        public static extern int GetBooleanEntry(IntPtr I, int SetIndex, UInt32 EntryType, out UInt32 Value, UInt32 Flags, out IntPtr ErrorMessage);
        
        [DllImport("libpff.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "libpff_item_get_entry_value_floating_point")]
        public static extern int GetFloatingPointEntry(IntPtr I, int SetIndex, UInt32 EntryType, out Double Value, UInt32 Flags, out IntPtr ErrorMessage);

        [DllImport("libpff.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "libpff_item_get_entry_value_32bit")]
        public static extern int GetIntegerEntry(IntPtr I, int SetIndex, UInt32 EntryType, out UInt32 Value, UInt32 Flags, out IntPtr ErrorMessage);
        
        /// <summary>
        /// Returns the raw 64-bit filetime with no conversion. Callers turn it into text with
        /// Util.ConvertToTime and treat a raw 0 as a value that was not read.
        /// </summary>
        [DllImport("libpff.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "libpff_item_get_entry_value_filetime")]
        public static extern int GetFloatingPointEntryDate(IntPtr I, int SetIndex, UInt32 EntryType, out UInt64 Value, UInt32 Flags, out IntPtr ErrorMessage);
        
        /// <summary>
        /// Attachment reads in this class follow one order: this count, then GetMessageAttachments,
        /// then GetMessageAttachment for each index below the count.
        /// </summary>
        [DllImport("libpff.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "libpff_message_get_number_of_attachments")]
        public static extern int GetMessageAttachmentCount(IntPtr M, out int AttachmentCount, out IntPtr ErrorMessage);
        
        /// <summary>
        /// The handle returned here is freed only after the per-index loop has finished. That loop
        /// runs only when this call returns 1.
        /// </summary>
        [DllImport("libpff.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "libpff_message_get_attachments")]
        public static extern int GetMessageAttachments(IntPtr M, out IntPtr Attachments, out IntPtr ErrorMessage);
        
        [DllImport("libpff.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "libpff_message_get_attachment")]
        public static extern int GetMessageAttachment(IntPtr M, int AttachmentIndex, out IntPtr Attachment, out IntPtr ErrorMessage);
        
        /// <summary>
        /// Each size call pairs with the body call of the same kind below. GetBodyOST passes the
        /// size it read back in as the buffer size, so both calls must refer to the same body.
        /// </summary>
        [DllImport("libpff.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "libpff_message_get_plain_text_body_size")]
        public static extern int GetBodyPlainTextSize(IntPtr M, out UIntPtr BodySize, out IntPtr ErrorMessage);
        
        [DllImport("libpff.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "libpff_message_get_rtf_body_size")]
        public static extern int GetBodyRTFSize(IntPtr M, out UIntPtr BodySize, out IntPtr ErrorMessage);
        
        [DllImport("libpff.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "libpff_message_get_html_body_size")]
        public static extern int GetBodyHTMLSize(IntPtr M, out UIntPtr BodySize, out IntPtr ErrorMessage);
        
        [DllImport("libpff.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "libpff_message_get_plain_text_body")]
        public static extern int GetBodyPlainText(IntPtr M, IntPtr Value, UIntPtr StringSize, out IntPtr ErrorMessage);
        
        [DllImport("libpff.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "libpff_message_get_rtf_body")]
        public static extern int GetBodyRTF(IntPtr M, IntPtr Value, UIntPtr StringSize, out IntPtr ErrorMessage);
        
        [DllImport("libpff.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "libpff_message_get_html_body")]
        public static extern int GetBodyHTML(IntPtr M, IntPtr Value, UIntPtr StringSize, out IntPtr ErrorMessage);

        [DllImport("libpff.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "libpff_message_get_recipients")]
        public static extern int GetRecipients(IntPtr M, out IntPtr Recipients, out IntPtr ErrorMessage);
        
        [DllImport("libpff.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "libpff_attachment_get_type")]
        public static extern int GetAttachmentType(IntPtr A, out Int32 AttachmentType, out IntPtr ErrorMessage);
        
        /// <summary>
        /// The size comes back as a pointer-sized unsigned value, and GetSizeOST narrows it to 32
        /// bits.
        /// </summary>
        [DllImport("libpff.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "libpff_attachment_get_data_size")]
        public static extern int GetAttachmentSize(IntPtr A, out UIntPtr AttachmentSize, out IntPtr ErrorMessage);
        
        /// <summary>
        /// Returns the count of bytes copied into Buffer, or -1 on failure, as a pointer-sized
        /// integer. SaveContentsOST narrows it with ToInt32 before it writes that many bytes.
        /// </summary>
        [DllImport("libpff.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "libpff_attachment_data_read_buffer")]
        public static extern IntPtr GetAttachmentData(IntPtr A, IntPtr Buffer, UIntPtr BufferSize, out IntPtr ErrorMessage);
        
        /// <summary>
        /// Returns the new offset, or -1 on failure, as a pointer-sized value. Seek widens it to
        /// Int64.
        /// </summary>
        [DllImport("libpff.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "libpff_attachment_data_seek_offset")]
        public static extern IntPtr AttachmentSeekOffset(IntPtr A, long Offset, Int32 Whence, out IntPtr ErrorMessage);
        
        [DllImport("libpff.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "libpff_appointment_start_time")]
        public static extern IntPtr appointment_start_time(IntPtr A, long time, out IntPtr ErrorMessage);
        //helper methods
        
        public static int GetPriority(IntPtr nPtr)
        {
            // A missing entry reads as 0, which equals Priority.Normal. A stored 1 gives 1, which
            // is Priority.High.
            uint iPriority = GetMapiIntegerValueOST(Mapi.EntryTypes.MessagePriority, nPtr);
            return (Int32)iPriority;
        }

        public static int GetImportance(IntPtr nPtr)
        {
            // The raw value is returned unchanged. A missing entry reads as 0, the same number as
            // Importance.Low.
            uint iImportance = GetMapiIntegerValueOST(Mapi.EntryTypes.MessageImportance, nPtr);
            return (Int32)iImportance;
        }

        public static int GetReadUnRead(IntPtr nPtr)
        {
            // The stored status value is returned unchanged. GetEmailMessagesFromFolderOST turns
            // it into text for the row's read-status field.
            uint iStatus = GetMapiIntegerValueOST(Mapi.EntryTypes.MessageStatus, nPtr);
            return (Int32)iStatus;
        }

        /// <summary>
        /// Converts the stored byte size to whole KB with integer division, so 5000 bytes gives 4
        /// and anything under 1024 gives 0.
        /// </summary>
        public static int GetMessageSize(IntPtr nPtr)
        {
            uint iSize = GetMapiIntegerValueOST(Mapi.EntryTypes.MessageSize, nPtr);
            iSize = iSize / 1024;
            return (Int32)iSize;
        }

        /// <summary>
        /// GetEmailMessagesFromFolderOST turns the result into text for the row's body-check field.
        /// A message with no RTF entry reads 0 there and so reports 2.
        /// </summary>
        public static int GetBodyType(IntPtr nPtr)
        {
            uint iBodyHtmlSize = GetMapiIntegerValueOST(Mapi.EntryTypes.MessageBodyHTML, nPtr);
            uint iBodyRtfSize = GetMapiIntegerValueOST(Mapi.EntryTypes.MessageBodyRTF, nPtr);
            uint iBodyTextSize = GetMapiIntegerValueOST(Mapi.EntryTypes.MessageBodyText, nPtr);

            // Returns 1 when the RTF entry reads exactly 1, and 2 otherwise. These values match
            // BodyType.RTF and BodyType.HTML.
            if (iBodyRtfSize == 1)
                return (Int32)iBodyRtfSize;
            else
                return 2;
        }

        /// <summary>
        /// Matches "Name: value" where the name is letters, digits or '-', ignoring case. A line
        /// that does not match returns a default pair with a null Key, which callers use to skip
        /// it.
        /// </summary>
        private static KeyValuePair<string, string> GetHeader(string HeaderText)
        {
            KeyValuePair<string, string> KVH = new KeyValuePair<string, string>();

            // The name must be followed directly by a colon, so "X Y: z" does not match, because
            // the name stops at the space. Everything after the colon and any following
            // whitespace, up to the end of the string, becomes the value.
            Regex re = new Regex(@"^([a-z0-9\-]+):\s*(.*)", RegexOptions.IgnoreCase);
            Match ma = re.Match(HeaderText);

            if (ma.Groups.Count == 3)
            {
                KVH = new KeyValuePair<string, string>(ma.Groups[1].ToString(), ma.Groups[2].ToString());
            }

            return KVH;
        }

        /// <summary>
        /// Splits a raw header block into name/value pairs. Lines that start with whitespace are
        /// folded into the previous header. For example, "Subject: a" followed by " b" yields
        /// ("Subject", "a b"). Empty lines are dropped by the split. An empty or all-newline input
        /// leaves no element 0, so HeadersLines[0] throws.
        /// </summary>
        public static List<KeyValuePair<string, string>> GetHeaders(string HeadersString)
        {
            List<KeyValuePair<string, string>> Headers = new List<KeyValuePair<string, string>>();

            // A CRLF pair splits into an empty piece between '\r' and '\n'. RemoveEmptyEntries
            // drops that piece, so CRLF and LF text split into the same lines.
            string[] HeadersLines = HeadersString.Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);

            string currentHeadersLine = HeadersLines[0];
            for (int lineNumber = 1; lineNumber < HeadersLines.Length; lineNumber++)
            {
                string line = HeadersLines[lineNumber];

                // A line that starts with any whitespace character continues the header being
                // built. It is appended with its leading whitespace intact.
                if (System.Text.RegularExpressions.Regex.IsMatch(line, @"^\s"))
                {
                    currentHeadersLine += line;
                }
                else
                {
                    //adding old current headers line
                    KeyValuePair<string, string> kvh = GetHeader(currentHeadersLine);
                    if (kvh.Key != null) Headers.Add(kvh);

                    //changing current headers line
                    currentHeadersLine = line;
                }
            }
            //don't forget the last line

            KeyValuePair<string, string> kvh2 = GetHeader(currentHeadersLine);
            // The loop only flushes a header when the next one starts, so the header still being
            // built is added here.
            if (kvh2.Key != null) Headers.Add(kvh2);

            return Headers;
        }

        #endregion libpff function declarations
 


        #region get propeties

        /// <summary>
        /// Returns false when the native call fails or throws, because Value stays 0.
        /// </summary>
        protected static bool GetMapiBooleanValueOST(Mapi.EntryTypes MapiAttribute, int index, IntPtr _ItemHandler1)
        {
            uint Value = 0;

            try
            {
                IntPtr ErrorMessage = new IntPtr();
                // The result code is not checked here. Whatever the call leaves in Value decides
                // the returned bool.
                Int32 ret = OstToPst.GetBooleanEntry(_ItemHandler1, index, (uint)MapiAttribute, out Value, 0, out ErrorMessage);
            }

            catch (Exception ex)
            {
            }


            // Only the exact value 1 counts as true. A stored 2, for example, gives false.
            return Value == 1;
        }

        /// <summary>
        /// This overload always reads entry set 0. An exception from the native call is swallowed,
        /// and the value returned is then 0.
        /// </summary>
        protected static double GetMapiFloatingPointValueOST(Mapi.EntryTypes MapiAttribute, IntPtr _ItemHandler1)
        {
            double Value = 0;
            try
            {
                IntPtr ErrorMessage = new IntPtr();
                Int32 ret = OstToPst.GetFloatingPointEntry(_ItemHandler1, 0, (uint)MapiAttribute, out Value, 0, out ErrorMessage);
            }

            catch (Exception ex)
            {
            }


            return Value;
        }

        /// <summary>
        /// This overload has no try block. On a -1 result it reads the native error list, and if
        /// that list holds no readable message, the [0] index throws and the exception reaches the
        /// caller.
        /// </summary>
        protected static double GetMapiFloatingPointValueOST(Mapi.EntryTypes MapiAttribute, int index, IntPtr _ItemHandler1)
        {
            IntPtr ErrorMessage = new IntPtr();
            double Value = 0;

            Int32 ret = OstToPst.GetFloatingPointEntry(_ItemHandler1, index, (uint)MapiAttribute, out Value, 0, out ErrorMessage);
            if (ret == -1)
                OstToPst.GetErrorsFromIntPtr(ErrorMessage)[0].ToString();

            return Value;
        }

        /// <summary>
        /// Reads a 32-bit value from entry set 0. It returns 0 when the entry is missing.
        /// </summary>
        protected static uint GetMapiIntegerValueOST(Mapi.EntryTypes MapiAttribute, IntPtr _ItemHandler1)
        {
            IntPtr ErrorMessage = new IntPtr();
            uint Value = 0;

            Int32 ret = OstToPst.GetIntegerEntry(_ItemHandler1, 0, (uint)MapiAttribute, out Value, 0, out ErrorMessage);
            if (ret == -1)
                OstToPst.GetErrorsFromIntPtr(ErrorMessage)[0].ToString();

            return Value;
        }


        /// <summary>
        /// Does the same read as the overload above, but with a set index chosen by the caller and
        /// no error handling. The value returned starts at 0 before the call.
        /// </summary>
        protected static uint GetMapiIntegerValueOST(Mapi.EntryTypes MapiAttribute, int index, IntPtr _ItemHandler1)
        {
            IntPtr ErrorMessage = new IntPtr();
            uint Value = 0;

            Int32 ret = OstToPst.GetIntegerEntry(_ItemHandler1, index, (uint)MapiAttribute, out Value, 0, out ErrorMessage);

            return Value;
        }

        /// <summary>
        /// Reads libpff's native error structure. The message count comes from number_of_messages,
        /// and entries whose recorded size is 0 or less are skipped. P must point to a valid error
        /// structure; a zero pointer would fail in PtrToStructure.
        /// </summary>
        public static List<string> GetErrorsFromIntPtr(IntPtr P)
        {
            ErrorStruct er = (ErrorStruct)Marshal.PtrToStructure(P, typeof(ErrorStruct));
            List<String> Errors = new List<string>();

            for (int errorMessageIndex = 0; errorMessageIndex < er.number_of_messages; errorMessageIndex++)
            {
                // Sizes are read as 32-bit values at a stride of IntPtr.Size. In a 64-bit process,
                // entry 2 is read at byte offset 16.
                int ErrorMessageLength = Marshal.ReadInt32(er.sizes_uint_array, errorMessageIndex * IntPtr.Size);
                if (ErrorMessageLength > 0)
                {
                    // The message pointer for the same index is read at the same stride. It is
                    // read only when that entry's recorded size is positive.
                    IntPtr nativePtr = Marshal.ReadIntPtr(er.messages_string_array, errorMessageIndex * IntPtr.Size);
                    String Message = Marshal.PtrToStringAuto(nativePtr);
                    Errors.Add(Message);
                }
            }
            return Errors;
        }

        /// <summary>
        /// Reads a string property from entry set 0 in two native calls: one for the byte size and
        /// one for the UTF-8 bytes. It returns null when the size is 0 or the size call fails. The
        /// reported size can include a terminating NUL, which the TrimEnd below strips.
        /// </summary>
        private static unsafe string GetMapiStringValueOST(IntPtr _ItemHandler1, Mapi.EntryTypes MapiAttribute)
        {
            UIntPtr StringSize = new UIntPtr();
            IntPtr ErrorMessage = new IntPtr();

            string stringValue = null;
            Int32 ret = OstToPst.GetStringEntrySize(_ItemHandler1, 0, (uint)MapiAttribute, out StringSize, 0, out ErrorMessage);
            if (ret == -1)
                OstToPst.GetErrorsFromIntPtr(ErrorMessage)[0].ToString();

            // The size is narrowed to int for the array length. In a 64-bit process, a size that
            // does not fit in 32 bits makes ToUInt32 throw OverflowException, and the exception
            // goes to the caller.
            int StringByteLength = (int)(StringSize.ToUInt32());

            if (StringByteLength > 0)
            {
                byte[] StringValue = new byte[StringByteLength];

                // The buffer is pinned so the native side can write into it. The decode happens
                // inside the fixed block while the bytes are still pinned.
                fixed (Byte* _StringValue = StringValue)
                {
                    IntPtr pStringValue = (IntPtr)_StringValue;
                    ret = OstToPst.GetStringEntry(_ItemHandler1, 0, (uint)MapiAttribute, pStringValue, StringSize, 0, out ErrorMessage);
                    // The whole buffer is decoded as UTF-8. If the size reported is 6 for the text
                    // Hello plus its NUL, the decoded string is Hello followed by '\0', and the
                    // trim below leaves Hello.
                    stringValue = (System.Text.Encoding.UTF8.GetString(StringValue));
                }

                stringValue = stringValue.TrimEnd(new char[] { '\0' });
            }

            return stringValue;

        }

        #endregion get propeties

        #region member functions

        /// <summary>
        /// Returns the native result as a 64-bit value. -1 signals a failure.
        /// </summary>
        public static Int64 Seek(IntPtr ItemHandler, Int64 Offset, SeekStyle Whence)
        {
            IntPtr ErrorMessage = new IntPtr();

            // A new error pointer is passed on each call, and what it points to is never read.
            return (Int64)AttachmentSeekOffset(ItemHandler, Offset, (Int32)Whence, out ErrorMessage);
        }

        /// <summary>
        /// Returns 0 when the size cannot be read, which leaves nothing for SaveContentsOST to
        /// copy.
        /// </summary>
        public static uint GetSizeOST(IntPtr ItemHandler)
        {
            uint ValueLength = 0;

            try
            {
                UIntPtr AttachmentSize = new UIntPtr();
                IntPtr ErrorMessage = new IntPtr();
                Int32 ret = OstToPst.GetAttachmentSize(ItemHandler, out AttachmentSize, out ErrorMessage);

                if (ret == -1)
                {
                    ValueLength = 0;
                }
                else
                {
                    // In a 64-bit process, a size above the 32-bit range makes ToUInt32 throw
                    // OverflowException. The empty catch then leaves the result at 0, so nothing
                    // is copied.
                    ValueLength = AttachmentSize.ToUInt32();
                }
            }
            catch
            {
            }

            return ValueLength;
        }


        /// <summary>
        /// Writes an attachment's data to FilePath in 1024-byte chunks, deleting any existing file
        /// first. It returns true whenever no exception is raised, even if nothing was written.
        /// Only when at least one chunk is written is the file name appended to
        /// ClsData.AttachFilelist and to the "ATTACH" entry of ClsData.REDEMPTION_OBJPARAM. On an
        /// exception the partial file is closed and deleted, and false is returned.
        /// </summary>
        public static unsafe bool SaveContentsOST(IntPtr ItemHandler, string FilePath)
        {
            FileStream fs = null;
            bool bCheck = false;
            try
            {
                if (File.Exists(FilePath))
                {
                    Util.DeleteFile(FilePath);
                }
                // FileMode.Create also truncates an existing file. FileShare.ReadWrite lets other
                // handles read or write the file while this stream is open.
                fs = new FileStream(FilePath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);

                uint dwBytesRead = 0;
                uint dwTotalBytesRead = 0;
                uint dwBytesToRead = 1024;
                // A size of 0, from an empty attachment or a failed size read, skips the loop.
                // bCheck then stays false, and the method still returns true with an empty file
                // left on disk.
                uint dwTotalBytesToRead = GetSizeOST(ItemHandler);

                long seekResult = 0;


                // The read position is rewound to offset 0 before reading, so a handle that was
                // read earlier still saves from the start. A result of -1 skips the read loop
                // entirely.
                seekResult = OstToPst.Seek(ItemHandler, 0, OstToPst.SeekStyle.SetOffset);

                if (seekResult != -1)
                {
                    // For a 2500-byte attachment the loop reads 1024, then 1024, then 452 bytes.
                    // The last chunk is shortened because 2048 plus 1024 is at least 2500.
                    while (dwTotalBytesRead < dwTotalBytesToRead)
                    {
                        dwBytesToRead = 1024;

                        // part read
                        if (dwTotalBytesRead + 1024 >= dwTotalBytesToRead)
                        {
                            // The >= test also covers an exact fit. With 1024 of 2048 bytes read,
                            // this gives 1024, the same as a full chunk, and the loop then ends.
                            dwBytesToRead = dwTotalBytesToRead - dwTotalBytesRead;
                        }

                        // read data
                        IntPtr ErrorMessage = new IntPtr();
                        UIntPtr dwToRead = new UIntPtr(dwBytesToRead);

                        // A new buffer is made for each chunk and sized to the request, so the
                        // array for the last chunk is exactly the remaining length.
                        byte[] ChunkBuffer = new byte[dwBytesToRead];

                        int intdwBytesRead = 0;

                        fixed (byte* _ChunkBuffer = ChunkBuffer)
                        {
                            IntPtr pChunkBuffer = (IntPtr)_ChunkBuffer;

                            // The pointer-sized result is narrowed with ToInt32, and -1 means the
                            // read failed.
                            intdwBytesRead = (OstToPst.GetAttachmentData(ItemHandler, pChunkBuffer, dwToRead, out ErrorMessage)).ToInt32();

                            // Only the count that was actually returned is written, so a short
                            // read writes fewer bytes than were asked for.
                            if (intdwBytesRead != -1 && fs != null)
                            {
                                fs.Write(ChunkBuffer, 0, intdwBytesRead);
                                bCheck = true;
                            }
                        }
                        // The running total advances by the requested chunk size, not by the count
                        // the read returned. This is what guarantees the loop ends after ceil(size
                        // / 1024) passes.
                        dwTotalBytesRead = dwTotalBytesRead + dwBytesToRead;
                    }
                }

                if (fs != null)
                {
                    // The stream is closed before the bookkeeping below, so the file on disk is
                    // complete when its name is recorded.
                    fs.Close();
                    fs.Dispose();
                }

                if (bCheck)
                {
                    string sFileName = Util.GetFileNameFolderPath(FilePath);
                    // Each saved file adds a '#' followed by the formatted app data folder path
                    // and the trimmed file name. The list therefore starts with '#' and uses it as
                    // the separator.
                    ClsData.AttachFilelist = ClsData.AttachFilelist + "#" + Util.FormatFolderPath(ClsData.sAppData) + Util.TrimString(sFileName);

                    // Quotes are trimmed first and whitespace second. A name like ' "a.txt" ' with
                    // outer spaces keeps its quotes, because its first and last characters are
                    // spaces, not quotes.
                    sFileName = sFileName.Trim(new char[] { '\"', '\'' });
                    sFileName = sFileName.Trim();

                    // The first saved attachment creates the "ATTACH" key. Later ones are appended
                    // to it with ';' as the separator, so the value becomes a semicolon-separated
                    // path list.
                    if (ClsData.REDEMPTION_OBJPARAM != null && !ClsData.REDEMPTION_OBJPARAM.ContainsKey("ATTACH"))
                    {
                        ClsData.REDEMPTION_OBJPARAM.Add("ATTACH", Util.FormatFolderPath(ClsData.sAppData) + sFileName);
                    }

                    else if (ClsData.REDEMPTION_OBJPARAM != null && ClsData.REDEMPTION_OBJPARAM["ATTACH"] != null)
                    {
                        // For example, an existing value P1 plus a newly saved file b becomes P1,
                        // then ';', then the formatted app data path followed by b.
                        string sAttachPaths = ClsData.REDEMPTION_OBJPARAM["ATTACH"].ToString();
                        sAttachPaths = sAttachPaths + ";" + Util.FormatFolderPath(ClsData.sAppData) + sFileName;
                        ClsData.REDEMPTION_OBJPARAM["ATTACH"] = sAttachPaths;
                    }
                }

                return true;
            }

            catch (System.Exception ex1)
            {
                // This cleanup runs for any exception, including one thrown after the stream was
                // already closed above. Closing a FileStream a second time has no effect.
                if (fs != null)
                {
                    fs.Close();
                    fs.Dispose();
                }

                if (File.Exists(FilePath))
                    Util.DeleteFile(FilePath);

                return false;
            }
        }
        // keep only the last component of an attachment name so it stays a plain file name
        private static string GetAttachmentFileName(string sFilename)
        {
            if (string.IsNullOrEmpty(sFilename))
                return sFilename;

            // "C:\docs\a.txt" gives "a.txt" and "dir/b.pdf" gives "b.pdf". A name with no
            // separator comes back unchanged, and a name ending in a separator gives an empty
            // string.
            int pos = sFilename.LastIndexOfAny(new char[] { '\\', '/', ':' });
            return pos >= 0 ? sFilename.Substring(pos + 1) : sFilename;
        }

        //DTC : Microsoft Published Datetime Format
        private static DateTime GetDTCTime(ulong nanoseconds, ulong ticksPerNanosecond)
        {
            DateTime dtc = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc); // DTC time is stored in nanoseconds since Jan 1, 2000
            // For example, 1,000,000,000 nanoseconds divided by 100 gives 10,000,000 ticks, which
            // adds one second to the base date.
            long ticks = (long)(nanoseconds / ticksPerNanosecond);

            return dtc.AddTicks(ticks);
        }

        private static DateTime GetDTCTime(ulong nanoseconds)
        {
            // There are 100 nanoseconds in a tick
            return GetDTCTime(nanoseconds, 100);
        }

        // get task for specified item
        public static void GetTasksOST(IntPtr ptr, ref Hashtable HSH_TASKS_OST)
        {
            try
            {
                IntPtr ErrorMessage1 = new IntPtr();

                // The result codes of the two reads below are not checked, so a failed read leaves
                // its value at 0.
                ulong vStart = 0, vDue = 0;
                // The entry read as 0x8104 becomes STARTDATE, and the one read as 0x8105 becomes
                // DUEDATE.
                GetFloatingPointEntryDate(ptr, 0, (uint)0x8104, out vStart, 0, out ErrorMessage1);
                GetFloatingPointEntryDate(ptr, 0, (uint)0x8105, out vDue, 0, out ErrorMessage1);

                string sStartdate = vStart.ToString(); ;
                string sDuedate = vDue.ToString(); 
                // A raw value of 0 means the date was not read, and it is kept as "0" instead of
                // being converted.
                if(sStartdate != "0")
                    sStartdate = Util.ConvertToTime(vStart.ToString(),false);
                if (sDuedate != "0")
                    sDuedate = Util.ConvertToTime(vDue.ToString(), false); 

                if (!string.IsNullOrEmpty(sStartdate))
                {
                    // HSH_TASKS_OST is a Hashtable, and its Add throws on a key that already
                    // exists. The outer catch then ends the method with only the keys added up to
                    // that point.
                    HSH_TASKS_OST.Add("STARTDATE", sStartdate);
                }
                if (!string.IsNullOrEmpty(sDuedate))
                {
                    HSH_TASKS_OST.Add("DUEDATE", sDuedate);
                }

                uint vPercentCompelte = GetMapiIntegerValueOST(Mapi.EntryTypes.TaskPercentageCommplete, ptr);
                // The text of a uint is never empty, so PERVALUE is always added once this point
                // is reached. A missing entry gives "0".
                string sPercentage = vPercentCompelte.ToString();
                if (!string.IsNullOrEmpty(sPercentage))
                {
                    HSH_TASKS_OST.Add("PERVALUE", sPercentage);
                }

                bool vRecurrenceState = GetMapiBooleanValueOST(Mapi.EntryTypes.TaskIsRecurring, 0, ptr);
                // bool.ToString gives "True" or "False", so TRECURRENCE and the completion flag
                // are added as those words.
                string sRecurstate = vRecurrenceState.ToString();
                if (!string.IsNullOrEmpty(sRecurstate))
                {
                    HSH_TASKS_OST.Add("TRECURRENCE", sRecurstate);
                }

                bool vComplete = GetMapiBooleanValueOST(Mapi.EntryTypes.TaskIsComplete, 0, ptr);
                string sComplete = vComplete.ToString();
                if (!string.IsNullOrEmpty(sRecurstate))
                {
                    HSH_TASKS_OST.Add("TCOMPLETE", sComplete);
                }

                // Retrieve the value 
                uint vStatus = GetMapiIntegerValueOST(Mapi.EntryTypes.TaskStatus, ptr);
                string sStatus = "";
                // Status codes 0 to 4 are mapped to text. Any other value adds no STATUS key.
                if (vStatus >= 0 && vStatus <= 4)
                {
                    // A stored 3 maps to "waiting on someone else". A stored 7 fails the range
                    // test and adds nothing.
                    if (vStatus == 0)
                        sStatus = "not started";
                    else if (vStatus == 1)
                        sStatus = "in progress";
                    else if (vStatus == 2)
                        sStatus = "completed";
                    else if (vStatus == 3)
                        sStatus = "waiting on someone else";
                    else if (vStatus == 4)
                        sStatus = "deferred";
                    HSH_TASKS_OST.Add("STATUS", sStatus);
                }
            }

            catch
            {
            }
        }


        // get appointment for specified item
        public static void GetAppointmentOST(IntPtr ptr, ref Hashtable HSH_CALENDAR_OST)
        {
            try
            {
                IntPtr ErrorMessage1 = new IntPtr();
                // The dates follow the same pattern as the task dates: entries 0x820D and 0x820E
                // fill CALSTDATE and CALENDDATE, and a raw 0 is kept as the text "0".
                ulong vStart2 = 0, vEnd2 = 0;
                GetFloatingPointEntryDate(ptr, 0, (uint)0x820D, out vStart2, 0, out ErrorMessage1);
                GetFloatingPointEntryDate(ptr, 0, (uint)0x820E, out vEnd2 , 0, out ErrorMessage1);


                string sStartdate = vStart2.ToString(); ;
                string sDuedate = vEnd2.ToString(); 
                if (sStartdate != "0")
                    sStartdate = Util.ConvertToTime(vStart2.ToString(), false);
                if (sDuedate != "0")
                    sDuedate = Util.ConvertToTime(vEnd2.ToString(), false); 

                if (!string.IsNullOrEmpty(sStartdate))
                {
                    HSH_CALENDAR_OST.Add("CALSTDATE", sStartdate);
                }
                if (!string.IsNullOrEmpty(sDuedate))
                {
                    HSH_CALENDAR_OST.Add("CALENDDATE", sDuedate);
                }


                // A second pair, entries 0x8235 and 0x8236, fills FIRSTETIME and LASTETIME in the
                // same way and with the same 0 rule.
                ulong vStart1 = 0, vEnd1 = 0;
                GetFloatingPointEntryDate(ptr, 0, (uint)0x8235, out vStart1, 0, out ErrorMessage1);
                GetFloatingPointEntryDate(ptr, 0, (uint)0x8236, out vEnd1, 0, out ErrorMessage1);

                string sStartdate1 = vStart1.ToString();
                string sDuedate1 = vEnd1.ToString(); 
                if (sStartdate1 != "0")
                    sStartdate1 = Util.ConvertToTime(vStart1.ToString(), false);
                if (sDuedate1 != "0")
                    sDuedate1 = Util.ConvertToTime(vEnd1.ToString(), false); 

                if (!string.IsNullOrEmpty(sStartdate1))
                {
                    HSH_CALENDAR_OST.Add("FIRSTETIME", sStartdate1);
                }
                if (!string.IsNullOrEmpty(sDuedate1))
                {
                    HSH_CALENDAR_OST.Add("LASTETIME", sDuedate1);
                }

                // String reads return null when the entry has no bytes, so TIMEZONE and
                // CALLOCATION are added only when a value is present.
                string sTimeZone = GetMapiStringValueOST(ptr, Mapi.EntryTypes.AppointmentTimezone);

                if (!string.IsNullOrEmpty(sTimeZone))
                {
                    HSH_CALENDAR_OST.Add("TIMEZONE", sTimeZone);
                }

                string sLocation = GetMapiStringValueOST(ptr, Mapi.EntryTypes.AppointmentLocation);

                if (!string.IsNullOrEmpty(sLocation))
                {
                    HSH_CALENDAR_OST.Add("CALLOCATION", sLocation);
                }

                // DURATION and CALBUSY are always added as raw numbers. A missing entry is stored
                // as "0", not left out.
                uint iDuration = GetMapiIntegerValueOST(Mapi.EntryTypes.AppointmentDuration, ptr);
                string sDuration = iDuration.ToString();
                if (!string.IsNullOrEmpty(sDuration))
                    HSH_CALENDAR_OST.Add("DURATION",sDuration);



                uint iBusyStatus = GetMapiIntegerValueOST(Mapi.EntryTypes.AppointmentBusyStatus, ptr);
                string sBusyStatus = iBusyStatus.ToString();
                if (!string.IsNullOrEmpty(sBusyStatus))
                    HSH_CALENDAR_OST.Add("CALBUSY", sBusyStatus);



                // RECURRENCE holds "True" or "False" and is also always added. A failed read
                // counts as "False".
                bool bIsRecurring = GetMapiBooleanValueOST(Mapi.EntryTypes.AppointmentIsRecurring, 0, ptr);
                string sIsRecurring = bIsRecurring.ToString();
                if (!string.IsNullOrEmpty(sIsRecurring))
                    HSH_CALENDAR_OST.Add("RECURRENCE", sIsRecurring);

                string sRecurrancePattern = GetMapiStringValueOST(ptr, Mapi.EntryTypes.AppointmentRecurrencePattern);
                if (!string.IsNullOrEmpty(sRecurrancePattern))
                    HSH_CALENDAR_OST.Add("RECURRENCEVAL", sRecurrancePattern);


                // RECURRENCEVAL is present only when a non-empty pattern string was read just
                // above.
                if (HSH_CALENDAR_OST.ContainsKey("RECURRENCEVAL"))
                {
                    // Converting the stored value back to text gives the same pattern string that
                    // was read just above.
                    string sRecurVal = HSH_CALENDAR_OST["RECURRENCEVAL"].ToString();
                    if (!string.IsNullOrEmpty(sRecurVal))
                    {
                        string sPattern = "";
                        string sInterval = "";
                        // Util.GetRecurrencePatternFromRecurrenceData returns the pattern and
                        // fills sInterval through the reference. An empty interval adds no
                        // INTERVAL key, and an INTERVAL key that already exists is left alone.
                        sPattern = Util.GetRecurrencePatternFromRecurrenceData(sRecurVal, ref sInterval);
                        if (!string.IsNullOrEmpty(sInterval))
                        {
                            if (!HSH_CALENDAR_OST.ContainsKey("INTERVAL"))
                                HSH_CALENDAR_OST.Add("INTERVAL", sInterval);
                        }
                        if (!string.IsNullOrEmpty(sPattern))
                        {
                            try
                            {
                                // The pattern is stored only when it converts to an integer from 1
                                // to 6. Parse errors are swallowed so that a bad pattern does not
                                // drop the rest of the appointment.
                                if (int.Parse(Util.ConvertToType("Int32", sPattern)) <= 6 && int.Parse(Util.ConvertToType("Int32", sPattern)) != 0)
                                {
                                    // For example, a pattern that converts to 3 is stored, while 0
                                    // or 7 is not. The key is overwritten instead of added, so a
                                    // value already stored cannot make this step throw.
                                    if (HSH_CALENDAR_OST.ContainsKey("SENSITIVITY"))
                                        HSH_CALENDAR_OST["SENSITIVITY"] = sPattern;
                                    else
                                        HSH_CALENDAR_OST.Add("SENSITIVITY", sPattern);
                                }
                            }
                            catch { }
                        }
                    }
                }
            }

            catch
            {
            }
        }

        // get contact for specified item
        public static void GetContactDetailsOST(IntPtr ptr,ref Hashtable HSH_CONTACT_OST)
        {
            try
            {

                // Each string read returns null for an absent entry, so each key below is added
                // only when its value is non-empty. Hashtable.Add throws on a duplicate key, and
                // the outer catch then keeps everything added before it.
                string sInitials = GetMapiStringValueOST(ptr, Mapi.EntryTypes.ContactInitials);
                string sGiven = GetMapiStringValueOST(ptr, Mapi.EntryTypes.ContactGivenName);
                string sSurname = GetMapiStringValueOST(ptr, Mapi.EntryTypes.ContactSurname);
                string sTitle = GetMapiStringValueOST(ptr, Mapi.EntryTypes.ContactTitle);
                // FNAME gets the given name exactly as stored, before the surname is appended
                // below.
                if (!string.IsNullOrEmpty(sGiven))
                {
                    HSH_CONTACT_OST.Add("FNAME", sGiven);
                }

                // check if sGiven doesn't already include the surname
                if (!string.IsNullOrEmpty(sSurname) && !string.IsNullOrEmpty(sGiven) && !sGiven.Contains(" " + sSurname))
                {
                    // Given "Ann" and surname "Lee", the result is "Ann Lee". A given name that
                    // already holds "Ann Lee" contains " Lee" and is left unchanged.
                    sGiven = sGiven + " " + sSurname;
                }
                // The combined name goes to ClsData.SplitContactFnameMNameLNameFromSubject
                // together with the same table. When there is no given name, the null or empty
                // value is passed through unchanged.
                ClsData.SplitContactFnameMNameLNameFromSubject(sGiven, ref HSH_CONTACT_OST);
                if (!string.IsNullOrEmpty(sTitle))
                {
                    HSH_CONTACT_OST.Add("TITLE", sTitle); 
                }
                if (!string.IsNullOrEmpty(sInitials))
                {
                    HSH_CONTACT_OST.Add("INITIALS", sInitials);
                }


                // Email
                string sEmail = GetMapiStringValueOST(ptr, Mapi.EntryTypes.ContactEmailAddress1);
                // The three addresses map to EMAIL, EMAIL2 and EMAIL3 independently. A missing
                // first address does not move the others down one key.
                if (!string.IsNullOrEmpty(sEmail))
                {
                    HSH_CONTACT_OST.Add("EMAIL", sEmail); 
                }
                string sEmail2 = GetMapiStringValueOST(ptr, Mapi.EntryTypes.ContactEmailAddress2);
                if (!string.IsNullOrEmpty(sEmail2))
                {
                    HSH_CONTACT_OST.Add("EMAIL2", sEmail2); 
                }
                string sEmail3 = GetMapiStringValueOST(ptr, Mapi.EntryTypes.ContactEmailAddress3);
                if (!string.IsNullOrEmpty(sEmail3))
                {
                    HSH_CONTACT_OST.Add("EMAIL3", sEmail3); 
                }
                // The distribution list name shares this table because
                // GetEmailMessagesFromFolderOST also sends DISTLIST items through this method.
                string sGrp = GetMapiStringValueOST(ptr, Mapi.EntryTypes.DistributionListName);
                if (!string.IsNullOrEmpty(sGrp))
                    HSH_CONTACT_OST.Add("EMAILMEMBERGRP", sGrp); 


                // PhoneNumbers
                string sPNumber = GetMapiStringValueOST(ptr, Mapi.EntryTypes.ContactPrimaryPhoneNumber);
                if (!string.IsNullOrEmpty(sPNumber))
                {
                    HSH_CONTACT_OST.Add("PRIMARYPHONE", sPNumber); 
                }
                string sABNumber = GetMapiStringValueOST(ptr, Mapi.EntryTypes.ContactBusinessPhoneNumber1);
                if (!string.IsNullOrEmpty(sABNumber))
                {
                    HSH_CONTACT_OST.Add("BUSINESSPHONE", sABNumber); 
                }
                string sABNumber2 = GetMapiStringValueOST(ptr, Mapi.EntryTypes.ContactBusinessPhoneNumber2);
                if (!string.IsNullOrEmpty(sABNumber2))
                {
                    HSH_CONTACT_OST.Add("BUSINESSPHONE2", sABNumber2); 
                }
                string sAHNumber = GetMapiStringValueOST(ptr, Mapi.EntryTypes.ContactHomePhoneNumber);
                if (!string.IsNullOrEmpty(sAHNumber))
                {
                    HSH_CONTACT_OST.Add("HOMEPHONE", sAHNumber); 
                }
                string sMNumber = GetMapiStringValueOST(ptr, Mapi.EntryTypes.ContactMobilePhoneNumber);
                if (!string.IsNullOrEmpty(sMNumber))
                {
                    HSH_CONTACT_OST.Add("MOBILEPHONE", sMNumber); 
                }
                string sCbNumber = GetMapiStringValueOST(ptr, Mapi.EntryTypes.ContactCallbackPhoneNumber);
                if (!string.IsNullOrEmpty(sCbNumber))
                {
                    HSH_CONTACT_OST.Add("CALLBACKPHONE", sCbNumber);
                }
                string sABFNumber = GetMapiStringValueOST(ptr, Mapi.EntryTypes.ContactBusinessFaxNumber);
                if (!string.IsNullOrEmpty(sABFNumber))
                {
                    HSH_CONTACT_OST.Add("FAX", sABFNumber); 
                }
                // Company Details
                string sCName = GetMapiStringValueOST(ptr, Mapi.EntryTypes.ContactCompanyName);
                if (!string.IsNullOrEmpty(sCName))
                {
                    HSH_CONTACT_OST.Add("COMPANY", sCName); 
                }
                string sDeptName = GetMapiStringValueOST(ptr, Mapi.EntryTypes.ContactDepartmentName);
                if (!string.IsNullOrEmpty(sDeptName))
                {
                    // The department name is stored under the CATEGORIES key.
                    HSH_CONTACT_OST.Add("CATEGORIES", sDeptName); 
                }
                string sJType = GetMapiStringValueOST(ptr, Mapi.EntryTypes.ContactJobTitle);
                if (!string.IsNullOrEmpty(sJType))
                {
                    HSH_CONTACT_OST.Add("JOBTITLE", sJType); 
                }
                string sCountry = GetMapiStringValueOST(ptr, Mapi.EntryTypes.ContactCountry);
                if (!string.IsNullOrEmpty(sCountry))
                {
                    HSH_CONTACT_OST.Add("BCOUNTRY", sCountry);
                }
                string sAddress = GetMapiStringValueOST(ptr, Mapi.EntryTypes.ContactPostalAddress);
                if (!string.IsNullOrEmpty(sAddress))
                {
                    HSH_CONTACT_OST.Add("ADDRESS", sAddress); 
                }
                string sBStreetAddress = GetMapiStringValueOST(ptr, Mapi.EntryTypes.LIBPFF_ENTRY_TYPE_CONTACT_OFFICE_LOCATION);
                if (!string.IsNullOrEmpty(sBStreetAddress))
                {
                    HSH_CONTACT_OST.Add("BSTREET", sBStreetAddress); 
                }
                string sHStreetAddress = GetMapiStringValueOST(ptr, Mapi.EntryTypes.LIBPFF_ENTRY_TYPE_CONTACT_LOCALITY);
                if (!string.IsNullOrEmpty(sHStreetAddress))
                {
                    HSH_CONTACT_OST.Add("HSTREET", sHStreetAddress); 
                }
                string sFileAs = GetMapiStringValueOST(ptr, Mapi.EntryTypes.LIBPFF_ENTRY_TYPE_CONTACT_GENERATIONAL_ABBREVIATION);
                if (!string.IsNullOrEmpty(sFileAs))
                {
                    HSH_CONTACT_OST.Add("FILEAS", sFileAs);
                }
            }

            catch
            {
            }
        }

        /// <summary>
        /// Builds a comma-separated list of attachment long names, each followed by a trailing
        /// comma. When bWritePst is true, each attachment with a long name is also saved to the app
        /// data folder.
        /// Whatever has been built so far is returned even on an error.
        /// </summary>
        public static string GetAttachmentForAnyMessage(IntPtr nMsgPtr,bool bWritePst)
        {
            StringBuilder sAttachBuilder = new StringBuilder();
            try
            {
                int iCnt = 0;
                IntPtr ErrorMessage1 = new IntPtr();

                // If the count reads as 0, nothing is read and an empty string is returned.
                Int32 ret = OstToPst.GetMessageAttachmentCount(nMsgPtr, out iCnt, out ErrorMessage1);

                if (iCnt > 0)
                {
                    ErrorMessage1 = IntPtr.Zero;

                    IntPtr AttachmentsPtr = new IntPtr();

                    ret = OstToPst.GetMessageAttachments(nMsgPtr, out AttachmentsPtr, out ErrorMessage1);

                    // Only a result of exactly 1 counts as success here. The loop then runs over
                    // the count read earlier.
                    if (ret == 1)
                    {
                        for (int atIndex = 0; atIndex < iCnt; atIndex++)
                        {
                            IntPtr AttachmentPtr = new IntPtr();

                            ret = OstToPst.GetMessageAttachment(nMsgPtr, atIndex, out AttachmentPtr, out ErrorMessage1);
                    
                            // A missing long file name reads as null. That attachment is then
                            // listed without a name and is not saved.
                            string sFilename = GetMapiStringValueOST(AttachmentPtr, Mapi.EntryTypes.AttachmentFilenameLong);
                            
                            int iAttachType = 0;
                            
                            ret = OstToPst.GetAttachmentType(AttachmentPtr, out iAttachType, out ErrorMessage1);

                            // StringBuilder.Append(null) appends nothing, so an attachment with no
                            // name still adds a comma. Names "a.txt" and none give "a.txt,,".
                            sAttachBuilder.Append(sFilename);
                            sAttachBuilder.Append(",");

                            if (bWritePst && !string.IsNullOrEmpty(sFilename))
                            {
                                // The GUID suffix from ClsData.GlobalGuid, which is renewed for
                                // each message, keeps same-named attachments from different
                                // messages from overwriting each other.
                                SaveContentsOST(AttachmentPtr, Util.FormatFolderPath(ClsData.sAppData) + GetAttachmentFileName(sFilename) + ClsData.GlobalGuid);
                            }
                            // Each attachment handle is freed only after SaveContentsOST has
                            // finished reading from it.
                            OstToPst.FreeItem(ref AttachmentPtr, out ErrorMessage1);
                        }
                        // The collection handle is freed after all the per-index handles.
                        OstToPst.FreeItem(ref AttachmentsPtr, out ErrorMessage1);
                    }
                }
                return sAttachBuilder.ToString();
            }
            catch
            {
                return sAttachBuilder.ToString();
            }
        }

        /// <summary>
        /// Picks the first non-empty body in the order HTML, then RTF, then plain text, and reports
        /// the choice through PreferredType. It returns null when all three sizes are 0.
        /// </summary>
        public static unsafe string GetBodyOST(IntPtr bodyptr, ref BodyType PreferredType)
        {
            UIntPtr bodyPlainTextStringSize = new UIntPtr();
            UIntPtr bodyHtmlTextStringSize = new UIntPtr();
            UIntPtr bodyRTFTextStringSize = new UIntPtr();

            IntPtr ErrorMessage1 = new IntPtr();

            string bodyText = null;

            int TextByteLength = 0;

            OstToPst.GetBodyHTMLSize(bodyptr, out bodyHtmlTextStringSize, out ErrorMessage1);//get HTMLBody size
            // A size of 0, or a failed size read, moves the choice on to the next kind of body.
            TextByteLength = (int)bodyHtmlTextStringSize.ToUInt32();

            if (TextByteLength <= 0) //if HTMLBody is null take RTFBody
            {
                OstToPst.GetBodyRTFSize(bodyptr, out bodyRTFTextStringSize, out ErrorMessage1);
                TextByteLength = (int)bodyRTFTextStringSize.ToUInt32();
                if (TextByteLength <= 0) //if RTFBody is null take TextBody for message
                {
                    OstToPst.GetBodyPlainTextSize(bodyptr, out bodyPlainTextStringSize, out ErrorMessage1);
                    TextByteLength = (int)bodyPlainTextStringSize.ToUInt32();
                    PreferredType = OstToPst.BodyType.PlainText;
                }
                else
                {
                    PreferredType = OstToPst.BodyType.RTF;
                }
            }
            else  // if HTMLBody not null take HTMLBody for message
            {
                PreferredType = OstToPst.BodyType.HTML;
            }

            if (TextByteLength > 0)
            {
                // The buffer size equals the size of the chosen body, and each case below passes
                // that same size value to its native call, so the two match.
                byte[] TextValue = new byte[TextByteLength];


                fixed (Byte* bodyText_ = TextValue)
                {
                    IntPtr pTextValue = (IntPtr)bodyText_;

                    switch (PreferredType)
                    {

                        case OstToPst.BodyType.HTML:
                            // The three cases differ only in which native call fills the buffer.
                            // Decoding follows the same charset rule in each case.
                            OstToPst.GetBodyHTML(bodyptr, pTextValue, bodyHtmlTextStringSize, out ErrorMessage1);
                            // With no charset known yet, the bytes are decoded with the system
                            // default ANSI code page. Otherwise the charset taken from the headers
                            // is used.
                            if (string.IsNullOrEmpty(ClsData.sCharSet))
                            {
                                bodyText = ((System.Text.Encoding.Default.GetString(TextValue)));
                            }
                            else
                            {
                                System.Text.Encoding Enc = Util.GetEncoding(ClsData.sCharSet);
                                bodyText = Enc.GetString(TextValue);
                            }
                            break;
                        case OstToPst.BodyType.RTF:
                            OstToPst.GetBodyRTF(bodyptr, pTextValue, bodyRTFTextStringSize, out ErrorMessage1);
                            if (string.IsNullOrEmpty(ClsData.sCharSet))
                            {
                                bodyText = ((System.Text.Encoding.Default.GetString(TextValue)));
                            }
                            else
                            {
                                System.Text.Encoding Enc = Util.GetEncoding(ClsData.sCharSet);
                                bodyText = Enc.GetString(TextValue);
                            }
                            break;
                        case OstToPst.BodyType.PlainText:
                            OstToPst.GetBodyPlainText(bodyptr, pTextValue, bodyPlainTextStringSize, out ErrorMessage1);
                            if (string.IsNullOrEmpty(ClsData.sCharSet))
                            {
                                bodyText = ((System.Text.Encoding.Default.GetString(TextValue)));
                            }
                            else
                            {
                                System.Text.Encoding Enc = Util.GetEncoding(ClsData.sCharSet);
                                bodyText = Enc.GetString(TextValue);
                            }
                            break;

                    }
                }

                if (!String.IsNullOrEmpty(bodyText))
                {
                    // When no charset was known, or it was utf-8, the body itself is searched for
                    // a charset declaration. If one is found, the same raw bytes are decoded again
                    // with it. This also overwrites ClsData.sCharSet for the rest of this message.
                    if (String.IsNullOrEmpty(ClsData.sCharSet) || (ClsData.sCharSet == "utf-8"))
                    {
                        bool bHtmlCharSet = true;
                        // The search runs over the text already decoded. Its result replaces both
                        // HTMLCharSet and sCharSet, even when it is empty.
                        ClsData.HTMLCharSet = Util.RetrieveCharsetFromHtml(bodyText, ref bHtmlCharSet,0);
                        ClsData.sCharSet = ClsData.HTMLCharSet;
                        if (!string.IsNullOrEmpty(ClsData.sCharSet))
                        {

                            // Only a non-empty result causes a second decode of the same raw
                            // bytes. If RetrieveCharsetFromHtml returns another charset name, the
                            // text is rebuilt with it; if it returns nothing, the first decode
                            // stands.
                            System.Text.Encoding Enc = Util.GetEncoding(ClsData.sCharSet);
                            bodyText = Enc.GetString(TextValue);
                        }
                    }
                }
                // Native buffers can carry trailing NULs that would otherwise end up in the
                // exported body text.
                bodyText = bodyText.TrimEnd(new char[] { '\0' });
            }
            return bodyText;
        }

        public static string GetBodyForAnyMessage(IntPtr nMsgPtr,string sBodyType,bool bWritePst)
        {
            string sBody = "";
            try
            {
                // HTML is only a starting value. GetBodyOST overwrites it with the type it picked,
                // and that choice is not passed back to the caller.
                OstToPst.BodyType iBodyType = OstToPst.BodyType.HTML;

                sBody = OstToPst.GetBodyOST(nMsgPtr, ref iBodyType);
                return sBody;
            }
            catch
            {
                // If GetBodyOST throws, sBody is still "", and that is what is returned.
                return sBody;
            }
        }

        /// <summary>
        /// Maps the stored REDMOBJTYPE to the data kind that the writer expects, then applies the
        /// attachment include/exclude rule. It returns "includeexlude" for an item that is skipped
        /// and "" otherwise, including on error.
        /// </summary>
        public static string GetWriteDataNoRedmpOST(IntPtr nMsgPtr, ref Hashtable HashWriteDetails, string sType, string sSubject, string sSentTime, string sReceiveTime, ref Hashtable HashConCalTask)
        {
            
            try
            {
                // CALENDAR, TASK, JOURNAL and MAIL are compared with exact case. CONTACT and
                // DISTLIST are upper-cased before the comparison.
                string strType = Util.AddItemsReadItemsfromHashTable(false, ref ClsData.REDEMPTION_OBJPARAM, true, "REDMOBJTYPE", "");
                // "CALENDAR" becomes "calendardata". A lower-case "calendar" matches no branch and
                // reaches the writer unchanged.
                if (strType == "CALENDAR")
                {
                    strType = "calendardata";
                }
                else if (strType.ToUpper() == "CONTACT")
                {
                    strType = "contactdata";
                }
                else if (strType.ToUpper() == "DISTLIST")
                {
                    strType = "contactdata";
                }
                else if (strType == "TASK")
                {
                    strType = "taskdata";
                }
                else if (strType == "JOURNAL")
                {
                    strType = "journaldata";
                }
                else if (strType == "MAIL")
                {
                    strType = "maildata";
                }

                bool bExclu = false;
                // When the attachment check is off, every item goes straight on to be written.
                if (ClsData.IncludeExcludeAttachCheck)
                {
                    string sSubjread = "";
                    // ATTACH_INCLUDE, when present, is passed to
                    // ClsData.IncludeExcludeMailsAttachments, which sets bExclu through the
                    // reference.
                    if (ClsData.REDEMPTION_OBJPARAM != null && ClsData.REDEMPTION_OBJPARAM.ContainsKey("ATTACH_INCLUDE"))
                    {
                        sSubjread = ClsData.REDEMPTION_OBJPARAM["ATTACH_INCLUDE"].ToString();
                        ClsData.IncludeExcludeMailsAttachments(sSubjread, ref bExclu);
                        if (bExclu)
                        {
                            // Returning here, before the body is read, means the caller does not
                            // count this item as exported.
                            return "includeexlude";
                        }
                    }
                    else
                    {
                        //Include or exclude
                        if (ClsData.IncludeExclude == 1)
                            return "includeexlude";
                    }
                }



                // The body is read only after the exclusion checks, so a skipped item never loads
                // its body.
                OstToPst.BodyType iBodyType = OstToPst.BodyType.HTML;

                string sBody = OstToPst.GetBodyOST(nMsgPtr, ref iBodyType);

                // When GetEmailMessagesFromFolderOST is the caller, HashConCalTask holds the
                // contact, appointment or task keys gathered for this item. For MAIL and JOURNAL
                // items it is empty.
                ClsData.WriteMailDataToPSTNoRedmp(sBody, sSubject, strType, ref HashWriteDetails, ref HashConCalTask);

                // The body string is released right after it is written, because bodies can be
                // large.
                sBody = string.Empty;
                return "";
            }
            catch (Exception ex)
            {
                // An error is traced and then reported as "", the same result as a written item,
                // so the caller still counts the item.
                Util.WriteTrace("Error in GetWriteData:: " + ex.ToString());
                return "";
            }
        }

        /// <summary>
        /// Reads one item's properties, attachments and type-specific details, then adds a row for
        /// it. When bWritePst is false, only the newest row is shown in the grid. When it is true,
        /// every row in ClsData.dtEsobleZoPST is exported.
        /// </summary>
        public static void GetEmailMessagesFromFolderOST(ref IntPtr nMsgPtr, int index, ref ClsMain objClsMain, uint nType, string sNodeName, bool bWritePst, ref FrmProgress progressDialog, ref frmLoadMailProgress objLoadProgress, ref System.Windows.Forms.DataGridView objLstViewMail, ref System.Windows.Forms.ImageList objImageList, string objPstFolder, string sFolderPath, string sFldType)
        {
            try
            {
                string sType = string.Empty;
                string sCatogaryStr = "MAIL";
                // RetrieveMailTypeOST returns the message class and sets sCatogaryStr, which later
                // picks the detail reader for export.
                sType = RetrieveMailTypeOST(nType, ref sCatogaryStr);

                int cnt = 0;
                IntPtr ErrorMessage = new IntPtr();
                int ret = 0;
                // This first pass over the headers looks only for a charset. The second pass
                // further down also fills From, Sender and To.
                string sHeaderText = GetMapiStringValueOST(nMsgPtr, Mapi.EntryTypes.MessageHeaders);
                // The charset is cleared and then taken from the first Content-Type or charset
                // header only. The break stops later headers from replacing it.
                ClsData.HTMLCharSet = "";
                ClsData.sCharSet = "";
                if (!string.IsNullOrEmpty(sHeaderText))
                {
                    List<KeyValuePair<string, string>> headers = GetHeaders(sHeaderText);
                    foreach (KeyValuePair<string, string> headerLine in headers)
                    {
                        // Keys are never null here, because GetHeaders drops pairs with a null
                        // key. ToLower makes the name match ignore case.
                        if (headerLine.Key.ToLower().Equals("content-type") || headerLine.Key.ToLower().Equals("charset"))
                        {
                            if (string.IsNullOrEmpty(ClsData.sCharSet) && string.IsNullOrEmpty(ClsData.HTMLCharSet))
                            {
                                bool bHtmlCharSet = true;
                                ClsData.HTMLCharSet = Util.RetrieveCharsetFromHtml(headerLine.Value, ref bHtmlCharSet,0);
                                ClsData.sCharSet = ClsData.HTMLCharSet;
                                break;
                            }
                        }
                    }
                }


                // These values are turned into text here because the row is filled with strings.
                string sImportance = GetImportance(nMsgPtr).ToString();
                string sBodyCheck = GetBodyType(nMsgPtr).ToString();
                string sDocAtt = GetMapiStringValueOST(nMsgPtr, Mapi.EntryTypes.MessageBodyCodepage);
                string sReadStatus = GetReadUnRead(nMsgPtr).ToString();
                string sSize = GetMessageSize(nMsgPtr).ToString();

                // The sender name and address are read from properties first. The header pass
                // below fills only whichever of them is still empty.
                string sDispName = GetMapiStringValueOST(nMsgPtr, Mapi.EntryTypes.MessageSenderName);
                string sFrom = GetMapiStringValueOST(nMsgPtr, Mapi.EntryTypes.MessageSenderEmailAddress);
                // The sender name replaces the address when the address is missing or at most two
                // characters long.
                if (string.IsNullOrEmpty(sFrom) && !string.IsNullOrEmpty(sDispName))
                    sFrom = sDispName;
                else if ((!string.IsNullOrEmpty(sFrom)) && (!string.IsNullOrEmpty(sDispName)) && (sFrom.Length <= 2))
                    sFrom = sDispName;
                string sSubject = GetMapiStringValueOST(nMsgPtr, Mapi.EntryTypes.MessageSubject);
                string sTo = GetMapiStringValueOST(nMsgPtr, Mapi.EntryTypes.LIBPFF_ENTRY_TYPE_MESSAGE_DISPLAY_TO);
                sHeaderText = GetMapiStringValueOST(nMsgPtr, Mapi.EntryTypes.MessageHeaders);

                ulong vdt1 = 0,vdt2 = 0,vdt3=0;
                IntPtr ErrorMessage1 = new IntPtr();
                // The entries 0xE06, 0x3007 and 0x3008 become vdtsent, vdtcre and vdtmodified, in
                // that order. A failed read leaves 0, which stays as the text "0".
                GetFloatingPointEntryDate(nMsgPtr, 0, 0xE06, out vdt1, 0, out ErrorMessage1);
                GetFloatingPointEntryDate(nMsgPtr, 0, 0x3007, out vdt2, 0, out ErrorMessage1);
                GetFloatingPointEntryDate(nMsgPtr, 0, 0x3008, out vdt3, 0, out ErrorMessage1);


                string vdtsent = vdt1.ToString();
                string vdtcre = vdt2.ToString();
                string vdtmodified = vdt3.ToString();
                if (vdtsent != "0")
                    vdtsent = Util.ConvertToTime(vdt1.ToString(),false);
                if (vdtcre != "0")
                    vdtcre = Util.ConvertToTime(vdt2.ToString(), false);
                if(vdtmodified != "0")
                    vdtmodified = Util.ConvertToTime(vdt3.ToString(), false);

                try
                {
                    // Only empty values are filled from the headers, so the properties read above
                    // take precedence over header lines.
                    if (!string.IsNullOrEmpty(sHeaderText))
                    {
                        List<KeyValuePair<string, string>> headers = GetHeaders(sHeaderText);
                        foreach (KeyValuePair<string, string> headerLine in headers)
                        {
                            if (headerLine.Key.ToLower().Equals("from"))
                            {
                                if (string.IsNullOrEmpty(sFrom))
                                    sFrom = headerLine.Value;
                            }
                            else if (headerLine.Key.ToLower().Equals("sender"))
                            {
                                if (string.IsNullOrEmpty(sDispName))
                                {
                                    sDispName = headerLine.Value;
                                }
                            }
                            else if (headerLine.Key.ToLower().Equals("to"))
                            {
                                try
                                {
                                    // With sTo set to "Ann", a To header of "ann" is already
                                    // contained when case is ignored, so it is skipped. A header
                                    // of "Bob" makes sTo "Ann,Bob".
                                    if (string.IsNullOrEmpty(sTo))
                                        sTo = headerLine.Value;
                                    else if (!sTo.ToLower().Contains(headerLine.Value.ToLower()))
                                        sTo = sTo + "," + headerLine.Value;
                                }
                                catch (System.FormatException)
                                {
                                    continue;
                                }
                            }
                            else if (headerLine.Key.ToLower().Equals("content-type") || headerLine.Key.ToLower().Equals("charset"))
                            {
                                // This runs only if the first pass found no charset, so the value
                                // found there is kept.
                                if (string.IsNullOrEmpty(ClsData.sCharSet) && string.IsNullOrEmpty(ClsData.HTMLCharSet))
                                {
                                    bool bHtmlCharSet = true;
                                    ClsData.HTMLCharSet = Util.RetrieveCharsetFromHtml(headerLine.Value, ref bHtmlCharSet,0);
                                    ClsData.sCharSet = ClsData.HTMLCharSet;
                                }
                            }
                        }
                    }
                }
                catch(Exception ex)
                {
                    ex.ToString();
                }

                int iAttachCnt = 0;
                string sAttachments = "";
                // Attachment files are saved here only in export mode. In list mode the loop still
                // runs, and only the attachments flag is recorded.
                ret = OstToPst.GetMessageAttachmentCount(nMsgPtr, out iAttachCnt, out ErrorMessage1);

                if (iAttachCnt > 0)
                {
                    try
                    {
                        IntPtr AttachmentsPtr = new IntPtr();
                        ErrorMessage = IntPtr.Zero;
                        ret = OstToPst.GetMessageAttachments(nMsgPtr, out AttachmentsPtr, out ErrorMessage);

                        // sAttachments becomes "1" as soon as the collection is obtained, even if
                        // no single attachment is read after that.
                        if (ret == 1)
                        {
                            sAttachments = "1";
                            for (int atIndex = 0; atIndex < iAttachCnt; atIndex++)
                            {
                                IntPtr AttachmentPtr = new IntPtr();

                                // An attachment whose handle cannot be obtained is skipped. Only
                                // handles returned with 1 are freed.
                                ret = OstToPst.GetMessageAttachment(nMsgPtr, atIndex, out AttachmentPtr, out ErrorMessage);
                                if (ret == 1)
                                {
                                    string sFilename = GetMapiStringValueOST(AttachmentPtr, Mapi.EntryTypes.AttachmentFilenameLong);
                                    if (bWritePst && !string.IsNullOrEmpty(sFilename))
                                    {
                                        // Attachments without a long file name are not saved here,
                                        // because the name is what forms the target path.
                                        SaveContentsOST(AttachmentPtr, Util.FormatFolderPath(ClsData.sAppData) + GetAttachmentFileName(sFilename) + ClsData.GlobalGuid);
                                    }
                                    OstToPst.FreeItem(ref AttachmentPtr, out ErrorMessage);
                                }
                            }
                            OstToPst.FreeItem(ref AttachmentsPtr, out ErrorMessage);
                        }
                    }
                    catch (Exception ex1)
                    {
                        Util.WriteTrace("Before all the property settings 150 : " + ex1.ToString());
                    }
                }
                // One table is made for each item. The detail readers fill it, and it is passed to
                // GetWriteDataNoRedmpOST for every exported row of this item.
                Hashtable HSH_CONTACT_OST = new Hashtable();
                if (bWritePst)
                {
                    // CONTACT and DISTLIST share the contact reader. MAIL and JOURNAL items gather
                    // no extra details.
                    if (sCatogaryStr == "CONTACT" || sCatogaryStr == "DISTLIST")
                    {
                        OstToPst.GetContactDetailsOST(nMsgPtr, ref HSH_CONTACT_OST);
                    }
                    else if (sCatogaryStr == "CALENDAR")
                    {
                        OstToPst.GetAppointmentOST(nMsgPtr, ref HSH_CONTACT_OST);
                    }
                    else if (sCatogaryStr == "TASK")
                    {
                        OstToPst.GetTasksOST(nMsgPtr, ref HSH_CONTACT_OST);
                    }
                }


                // The PST staging table is cleared before this item's row is added, so the export
                // loop below sees only the current item.
                if (bWritePst)
                    Util.ClearESOBLEZOPSTTable();

                // The numeric text of the message handle fills two argument positions of the row.
                // That is how the row refers back to the native item.
                objClsMain.FillDataToEsobleZoTableOST(sAttachments, sImportance, sReadStatus, sSize, nMsgPtr.ToString(), "", sType, "", sFrom, sDispName, sSubject, vdtsent, vdtcre, vdtmodified, nMsgPtr.ToString(), sTo, sBodyCheck, "", sNodeName, bWritePst);

                if (!bWritePst)
                {
                    if (objLstViewMail != null && objImageList != null)
                    {
                        // cnt is local and starts at 0, so whenever the table has rows, its last
                        // row is the one shown.
                        if (ClsData.dtEsobleZo.Rows.Count >= 1)
                        {
                            int iTotalRow = ClsData.dtEsobleZo.Rows.Count;
                            if (((iTotalRow - 1) >= 0) && ((cnt < iTotalRow)))
                            {
                                DataRow dr1 = ClsData.dtEsobleZo.Rows[iTotalRow - 1];
                                if (cnt < iTotalRow)
                                {
                                    ClsData.LoadIndividualMailsInToListView(objLstViewMail, objImageList, dr1, objLoadProgress, "");
                                    cnt = iTotalRow;
                                }
                            }
                        }
                    }
                }


                if (bWritePst)
                {
                    foreach (DataRow dr2 in ClsData.dtEsobleZoPST.Rows)
                    {
                        // When Util.AvoidEmailWithMoreThan5MBBodyContent returns true, the row is
                        // skipped before any of its fields are read.
                        if(Util.AvoidEmailWithMoreThan5MBBodyContent(dr2))
                            continue;

                        string drDateRecvd = dr2["DTRECVD"].ToString();
                        string drDateSent = dr2["DTSENT"].ToString();
                        string drModi = dr2["DTUNKNOWN"].ToString();
                        string drType = dr2["TYPE"].ToString().ToLower();

                        // When both the sent and received dates are empty, the modified date
                        // stands in for both. Rows still left without any date are not exported.
                        if (string.IsNullOrEmpty(drDateRecvd) && string.IsNullOrEmpty(drDateSent))
                        {
                            drDateRecvd = drModi;
                            drDateSent = drModi;
                        }

                        // A row with no sent or received date but with a modified date is exported
                        // using that date in both places. A row with none of the three dates is
                        // skipped without a progress update.
                        if (!string.IsNullOrEmpty(drDateRecvd) || !string.IsNullOrEmpty(drDateSent))
                        {
                            // drSubj is always empty at this point, so it takes the row's subject
                            // unchanged.
                            string drSubj = "";
                            if (string.IsNullOrEmpty(drSubj))
                            {
                                drSubj = dr2["SUBJECT"].ToString();
                            }
                            else
                            {
                                drSubj = drSubj + " " + dr2["SUBJECT"].ToString();
                            }

                            string sDomainMail = dr2["DOMAINMAIL"].ToString();

                            // A missing message id gets a new GUID in angle brackets. An id with
                            // an opening '<' but no closing '>' is closed.
                            if (string.IsNullOrEmpty(sDomainMail))
                            {
                                sDomainMail = "<" + System.Guid.NewGuid().ToString() + ">";
                            }
                            else if (sDomainMail.StartsWith("<") && (!sDomainMail.EndsWith(">")))
                            {
                                sDomainMail = sDomainMail + ">";
                            }
                            

                            bool bExclu = false;

                            // ClsData.IncludeExcludeMails judges the row by its sent date and
                            // subject and reports the result through bExclu. An excluded row still
                            // updates the progress label when a dialog is present.
                            ClsData.IncludeExcludeMails(drDateSent, drSubj, ref bExclu);

                            if (bExclu)
                            {
                                if (progressDialog != null)
                                {
                                    progressDialog.SetlblFileFolderName("Exporting mail items: " + drSubj);
                                }

                                continue;
                            }
                            else
                            {

                                string sFlPath = objPstFolder;
                                // "\Inbox\Sub\" becomes "Inbox\Sub". Only leading and trailing
                                // backslashes are removed.
                                sFlPath = sFlPath.Trim(new char[] { '\\' });


                                // These parameters go into ClsData.REDEMPTION_OBJPARAM before the
                                // type keys. GetWriteDataNoRedmpOST and the writer read them from
                                // there later in this same pass.
                                Util.AddItemsReadItemsfromHashTable(true, ref ClsData.REDEMPTION_OBJPARAM, true, "DOMAINMAIL", sDomainMail);
                                Util.AddItemsReadItemsfromHashTable(true, ref ClsData.REDEMPTION_OBJPARAM, true, "FOLDPATH", sFlPath);
                                Util.AddItemsReadItemsfromHashTable(true, ref ClsData.REDEMPTION_OBJPARAM, true, "COMPLETEPATH", sFolderPath);
                                Util.AddItemsReadItemsfromHashTable(true, ref ClsData.REDEMPTION_OBJPARAM, true, "FOLDTYPE", sFldType);


                                // The row type is matched by substring in this order: contact,
                                // distlist, calendar-like, task, journal, then mail. The order
                                // matters because a type can contain more than one of these words.
                                if (drType.ToLower().Contains("contact"))
                                {
                                    Util.AddItemsReadItemsfromHashTable(true, ref ClsData.REDEMPTION_OBJPARAM, true, "REDMOBJTYPE", "CONTACT");
                                    Util.AddItemsReadItemsfromHashTable(true, ref ClsData.REDEMPTION_OBJPARAM, true, "TYPE", "ipm.contact");
                                }
                                else if (drType.ToLower().Contains("distlist"))
                                {
                                    Util.AddItemsReadItemsfromHashTable(true, ref ClsData.REDEMPTION_OBJPARAM, true, "REDMOBJTYPE", "DISTLIST");
                                    Util.AddItemsReadItemsfromHashTable(true, ref ClsData.REDEMPTION_OBJPARAM, true, "TYPE", "ipm.distlist");
                                }
                                else if (drType.ToLower().Contains("calendar") || drType.ToLower().Contains("namedview") ||
                                    drType.ToLower().Contains("configuration") || drType.ToLower().Contains("appointment") ||
                                    drType.ToLower().Contains("meeting") || drType.ToLower().Contains("schedule"))
                                {
                                    Util.AddItemsReadItemsfromHashTable(true, ref ClsData.REDEMPTION_OBJPARAM, true, "REDMOBJTYPE", "CALENDAR");
                                    Util.AddItemsReadItemsfromHashTable(true, ref ClsData.REDEMPTION_OBJPARAM, true, "TYPE", "ipm.appointment");
                                }
                                else if (drType.ToLower().Contains("task"))
                                {
                                    Util.AddItemsReadItemsfromHashTable(true, ref ClsData.REDEMPTION_OBJPARAM, true, "REDMOBJTYPE", "TASK");
                                    Util.AddItemsReadItemsfromHashTable(true, ref ClsData.REDEMPTION_OBJPARAM, true, "TYPE", "ipm.task");
                                }
                                else if (drType.ToLower().Contains("activity") || drType.ToLower().Contains("journal"))
                                {
                                    Util.AddItemsReadItemsfromHashTable(true, ref ClsData.REDEMPTION_OBJPARAM, true, "REDMOBJTYPE", "JOURNAL");
                                    Util.AddItemsReadItemsfromHashTable(true, ref ClsData.REDEMPTION_OBJPARAM, true, "TYPE", "ipm.journal");
                                }
                                else
                                {
                                    Util.AddItemsReadItemsfromHashTable(true, ref ClsData.REDEMPTION_OBJPARAM, true, "REDMOBJTYPE", "MAIL");
                                    Util.AddItemsReadItemsfromHashTable(true, ref ClsData.REDEMPTION_OBJPARAM, true, "TYPE", "ipm.note");
                                }

                                drSubj = string.Empty;

                                // ClsData.AssignMailContactCalPropertiesNoRedmp can rewrite the
                                // dates, folder path, subject and type through its ref and out
                                // parameters. The values passed on below are its outputs.
                                Util.AddItemsReadItemsfromHashTable(true, ref ClsData.REDEMPTION_OBJPARAM, true, "SPLITSIZE", ClsData.nPstSplitSize.ToString());
                                ClsData.AssignMailContactCalPropertiesNoRedmp(dr2,ref drDateRecvd,ref drDateSent,sFlPath,out sFlPath,out drSubj,out drType);


                                // Once the trial counter reaches MAX_DEMO_MAIL_CNT, the export
                                // stops before this item unless the full-PST permission for this
                                // application type is set.
                                if (ClsData.APPLICATION_TYPE == "OST" && ClsData.b100MailsAllowedOST && ClsData.nLimitMailCntTrailVersion >= ClsData.MAX_DEMO_MAIL_CNT)
                                {
                                    if (ClsData.OFFICE365_LIVEEXCHANGE == "PST" && ClsData.bPSTAllowedFullOST)
                                    {
                                        ClsData.DEMO_APP_EXPORT_STOP = false;
                                    }
                                    else
                                    {
                                        ClsData.DEMO_APP_EXPORT_STOP = true;
                                    }
                                }

                                // The same check for a PST source uses its own trial flag and its
                                // own full-permission flag.
                                if (ClsData.APPLICATION_TYPE == "PST" && ClsData.b100MailsAllowedPST && ClsData.nLimitMailCntTrailVersion >= ClsData.MAX_DEMO_MAIL_CNT)
                                {
                                    if (ClsData.OFFICE365_LIVEEXCHANGE == "PST" && ClsData.bPSTAllowedFullOutlook)
                                    {
                                        ClsData.DEMO_APP_EXPORT_STOP = false;
                                    }
                                    else
                                    {
                                        ClsData.DEMO_APP_EXPORT_STOP = true;
                                    }
                                }

                                if (ClsData.DEMO_APP_EXPORT_STOP)
                                {
                                    break;
                                }

                                // The subject and dates passed here are the ones returned by the
                                // property assignment above, not the raw row values.
                                string sStatus1 = GetWriteDataNoRedmpOST(nMsgPtr, ref ClsData.REDEMPTION_OBJPARAM, sType, drSubj, drDateSent, drDateRecvd, ref HSH_CONTACT_OST);

                                // Only items that were not excluded by the attachment filter count
                                // toward the exported total and the trial counter.
                                if (sStatus1.ToLower() != "includeexlude")
                                {
                                    // Both counters go up by one for each written row. The trial
                                    // counter is the value that the checks above compare with
                                    // MAX_DEMO_MAIL_CNT.
                                    frmMainEDB.TotalPSTitems++;
                                    ClsData.nLimitMailCntTrailVersion++;
                                }

                                if (progressDialog != null)
                                {
                                    progressDialog.SetlblFileFolderName("Exporting mail items: " + drSubj);
                                }

                                if (progressDialog != null)
                                {
                                    progressDialog.SetlblTotalItems("Total items exported :" + frmMainEDB.TotalPSTitems.ToString());
                                }

                                // Pumps the UI message queue between items so the progress dialog
                                // can redraw during a long export.
                                System.Windows.Forms.Application.DoEvents();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception ends the work on this item after it is traced. The folder loop then
                // goes on with the next message.
                Util.WriteTrace("Error in GetEmailMessagesFromFolderOST : " + ex.ToString());
            }
        }

        /// <summary>
        /// Maps libpff item type numbers to a message class and a category. Any number not listed
        /// falls back to MAIL / IPM.Note, so unknown items are still exported as notes.
        /// </summary>
        private static string RetrieveMailTypeOST(uint nType, ref string sCategory)
        {
            // Type 15 maps the same way as 2, to CALENDAR and IPM.Appointment. Type 18 gives
            // IPM.Post under MAIL, and type 1 gives IPM.Activity under JOURNAL.
            if (11 == nType)
            {
                sCategory = "MAIL";
                return "IPM.Note";
            }
            else if (2 == nType)
            {
                sCategory = "CALENDAR";
                return "IPM.Appointment";
            }
            else if (8 == nType)
            {
                sCategory = "CONTACT";
                return "IPM.Contact";
            }
            else if (26 == nType)
            {
                sCategory = "TASK";
                return "IPM.Task";
            }
            else if (9 == nType)
            {
                sCategory = "DISTLIST";
                return "IPM.DistList";
            }
            else if (18 == nType)
            {
                sCategory = "MAIL";
                return "IPM.Post";
            }
            else if (15 == nType)
            {
                sCategory = "CALENDAR";
                return "IPM.Appointment";
            }
            else if (12 == nType)
            {
                sCategory = "MAIL";
                return "IPM.Note";
            }
            else if (1 == nType)
            {
                sCategory = "JOURNAL";
                return "IPM.Activity";
            }
            else
            {
                sCategory = "MAIL";
                return "IPM.Note";
            }
        }

        /// <summary>
        /// Processes each message in the folder in index order. Cancel and the trial stop flag both
        /// end the loop early.
        /// </summary>
        public static void GetFolderMessagesOST(ref IntPtr ptrFolder, ref ClsMain objClsMain, string sFldName, bool bWritePst, string sObjPstFolder, ref FrmProgress progressDialog, ref frmLoadMailProgress objLoadProgress, ref System.Windows.Forms.DataGridView objLstViewMail, ref System.Windows.Forms.ImageList objImageList, string sFolderPath, string sFldType, string sClientCloseFile, string sClientData)
        {
            try
            {
                IntPtr ErrorMessage = new IntPtr();

                int iMessageCount = 0;
            
                // If the count reads as 0 or less, no message in this folder is visited.
                GetNumberOfSubmessages(ptrFolder, out iMessageCount, out ErrorMessage);
                if (iMessageCount > 0)
                {
                    for (int i = 0; i < iMessageCount; i++)
                    {
                        // The trial stop flag is checked both before and after each item, so the
                        // folder loop ends right after the item that reached the limit.
                        if (ClsData.DEMO_APP_EXPORT_STOP)
                        {
                            break;
                        }
                        // This is cleared at the top of each pass, before the PST name, stop and
                        // cancel checks.
                        ClsData.HTMLCODEPAGE = "";

                        // A pending "::PSTNAME::" message from the TCP side switches the output
                        // PST name between items. The message is cleared once it has been used, so
                        // it is applied only once.
                        if (!string.IsNullOrEmpty(ClsData.TcpServerMsgPST) && (ClsData.TcpServerMsgPST.Contains("::PSTNAME")))
                        {
                            // "::PSTNAME::out2.pst" yields "out2.pst". A name equal to the current
                            // output name changes nothing, but the message is still cleared.
                            string sTmp = ClsData.TcpServerMsgPST.Replace("::PSTNAME::", "");
                            if (!string.IsNullOrEmpty(sTmp) && (sTmp != ClsData.OutPSTFileName))
                            {
                                ClsData.OutPSTFileName = sTmp;

                                if (!string.IsNullOrEmpty(ClsData.OutPSTFileName))
                                {
                                    Util.WriteTrace("PST Path : " + ClsData.OutPSTFileName);
                                }
                            }



                            if (progressDialog != null && ClsData.OFFICE365_LIVEEXCHANGE == "PST")
                            {
                                progressDialog.SetDisplayLocation("PST Location: " + ClsData.OutPSTFileName);
                            }

                            ClsData.TcpServerMsgPST = string.Empty;
                        }

                        // Cancellation is checked after the PST name update, so a pending name
                        // change is still applied on the pass that stops.
                        if (ClsData.CANCEL_OPERATION)
                        {
                            break;
                        }

                        // Waits on the file named by sClientCloseFile before each message is
                        // processed.
                        ClsData.WaitForBackendToMerge(sClientCloseFile);

                        // Per-message state is reset before each item. The charset, code page and
                        // parameter values from the previous message would otherwise leak into
                        // this one.
                        ClsData.GlobalGuid = "." + Guid.NewGuid().ToString();
                        ClsData.sCharSet = "";
                        ClsData.sCharSet2 = "";
                        ClsData.CodePageValue = "";
                        ClsData.CodePageValue2 = "";
                        ClsData.HTMLCharSet = "";
                        // Clearing the parameter table removes the previous message's ATTACH key,
                        // so SaveContentsOST starts a new path list for this message.
                        ClsData.REDEMPTION_OBJPARAM.Clear();
                        ClsData.AttachFilelist = string.Empty;

                        IntPtr nMsg = new IntPtr();
                        // The message handle and its item type are read by index and passed on
                        // together.
                        int ret = OstToPst.GetSubmessage(ptrFolder, i, out nMsg, out ErrorMessage);
                        
                        uint itemType;
                        ret = OstToPst.GetItemType(nMsg, out itemType, out ErrorMessage);

                        // bWritePst decides whether GetEmailMessagesFromFolderOST only lists the
                        // message in the grid or also exports it.
                        GetEmailMessagesFromFolderOST(ref nMsg, i, ref objClsMain, itemType, sFldName, bWritePst, ref progressDialog, ref objLoadProgress, ref objLstViewMail, ref objImageList, sObjPstFolder, sFolderPath, sFldType);

                        // An exported message is released here. A listed one stays open, because
                        // its preview reads it again through the SEEKKEY of its row.
                        if (bWritePst)
                            OstToPst.FreeItem(ref nMsg, out ErrorMessage);
                        
                        if (ClsData.DEMO_APP_EXPORT_STOP)
                        {
                            break;
                        }
                    }
                    iMessageCount++;
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
        }

        // get all mail messages in the specified folder
        public static void GetMessagesOST(ref IntPtr ptrFolder, ref ClsMain objClsMain, ref FrmProgress progressDialog, ref frmLoadMailProgress objLoadProgress, ref System.Windows.Forms.DataGridView objLstViewMail, ref System.Windows.Forms.ImageList objImageList, bool bWritePst, string objFolderPST, string sSelFldType, string sFolderPath, string sClientCloseFile, string sClientData)
        {
            try
            {
                int iSubFolderCount = 0;
                // If a stop was reached in an earlier folder, this returns before reading anything
                // from this folder.
                if (ClsData.DEMO_APP_EXPORT_STOP)
                {
                    return;
                }

                IntPtr ErrorMessage = new IntPtr();
                
                GetNumberOfSubfolders(ptrFolder, out iSubFolderCount, out ErrorMessage);

                // The folder's display name is passed down as the node name given to each message
                // row.
                string sFldName = GetMapiStringValueOST(ptrFolder,Mapi.EntryTypes.DisplayName);

                GetFolderMessagesOST(ref ptrFolder, ref objClsMain, sFldName, bWritePst, objFolderPST, ref progressDialog, ref objLoadProgress, ref objLstViewMail, ref objImageList, sFolderPath, sSelFldType, sClientCloseFile, sClientData);
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
        }

        /// <summary>
        /// Recursively walks a folder's subfolders depth-first and adds each one to the tree table
        /// under parent PID with a new GUID. Children are added before their parent's row. A folder
        /// with no container class is treated as IPF.Note.
        /// </summary>
        public static string GetSubfoldersValuesOST(IntPtr ptr, string PID)
        {
            // Each level of recursion creates its own ClsMain to add rows.
            ClsMain objClsMain = new ClsMain();
            string sFolderPath = "";

            try
            {
                int subFolderCount;
                IntPtr ErrorMessage = new IntPtr();

                GetNumberOfSubfolders(ptr, out subFolderCount, out ErrorMessage);
                string Foldername = GetMapiStringValueOST(ptr, Mapi.EntryTypes.DisplayName);

                if (subFolderCount > 0)
                {
                    //iterate through FolderItems
                    for (int i = 0; i < subFolderCount; i++)
                    {
                        int subsubFolderCount;
                        IntPtr ErrorMessage1 = new IntPtr();

                        // The GUID is created before the recursion below so that it can serve as
                        // the parent id of this subfolder's children.
                        string sguid = Guid.NewGuid().ToString();
                        IntPtr subFoldersPtr = new IntPtr();
                        
                        GetSubfolder(ptr, i, out subFoldersPtr, out ErrorMessage);
                        
                        string subFolder = GetMapiStringValueOST(subFoldersPtr, Mapi.EntryTypes.DisplayName);
                        GetNumberOfSubfolders(subFoldersPtr, out subsubFolderCount, out ErrorMessage1);
                        uint ecnt1 = 0;
                        GetItemType(subFoldersPtr, out ecnt1, out ErrorMessage1);
                        // A folder with no container class reads as null, which is replaced just
                        // below.
                        string sContainerClass = GetMapiStringValueOST(subFoldersPtr, Mapi.EntryTypes.ContainerClass);

                        if (subsubFolderCount > 0)
                        {
                            GetSubfoldersValuesOST(subFoldersPtr, sguid);
                        }

                        if (sContainerClass == null)
                        {
                            sContainerClass = "IPF.Note";
                        }

                        string[] sValues = new string[7];
                        sValues[0] = "";
                        sValues[1] = "";
                        sValues[2] = sguid;
                        sValues[3] = PID;
                        // The folder handle is stored in the row as decimal text and is not freed
                        // in this method.
                        sValues[4] = subFoldersPtr.ToString();
                        sValues[5] = subFolder;
                        sValues[6] = sContainerClass;

                        // The column order is two empty fields, own id, parent id, handle text,
                        // display name, then container class. GetFolderListFromOST fills the same
                        // order.
                        objClsMain.AddFoldersToTreeTable(ref sValues, "", "", "");
                    }
                }
                // sFolderPath is never assigned, so the result is "" on every path. The useful
                // output is the rows added to the tree table.
                return sFolderPath;
            }
            catch (Exception ex)
            {
                ex.ToString();
                return "";
            }
        }
        #endregion member functions        

        #region constructors

        /// <summary>
        /// Opens the file with libpff, read-only (access flag 1), and builds the top-level folder
        /// tree. It returns 0 once any top-level folder row has been added; otherwise it returns
        /// Status. Status is 1 when the open call reported an error pointer.
        /// </summary>
        public static int GetFolderListFromOST(string filename)
        {

            ClsMain objClsMain = new ClsMain();
            bool bRootNodeAdded = false;
            bool bSubFolderAdded = false;
            // A new GUID is made on each call. It is the root node's id and the parent id of every
            // top-level folder.
            string strRootPID = Guid.NewGuid().ToString();
            string strRootPIDKey = "0000000000000000000000000000000000000000000000000000";

            int Status = 0;
            try
            {
                IntPtr ErrorMessage = new IntPtr();
                // "mail.ost" gives "mail", while ".ost" stays ".ost" because its only dot is at
                // position 0.
                string WorkFileName = Util.GetFileNameFolderPath(filename);
                // The extension is removed from the file name for the root label. A leading dot at
                // position 0 is kept.
                int pos = WorkFileName.LastIndexOf(".");
                if (pos > 0)
                {
                    WorkFileName = WorkFileName.Substring(0, pos);
                }
                // This is the first native call, so a failure to load the library shows up here.
                // The stack trace in ex.ToString() then names CheckFileSignature, which the catch
                // below tests for.
                CheckFileSignature(filename, out ErrorMessage);

                // This must run before OpenFile. The handle is stored in the static field so that
                // later folder and message reads keep using the same open file.
                Initialize(out _PFFHandler, out ErrorMessage);

                OpenFile(_PFFHandler, filename, 1, out ErrorMessage);
                // ToString on the error pointer gives its numeric text, so any non-zero pointer
                // sets Status to 1. Reading continues either way.
                if (ErrorMessage.ToString() != "0")
                    Status = 1;
                IsCorrupted(_PFFHandler, out ErrorMessage);

                IntPtr RootFolder = new IntPtr();
                // The root and folder handles obtained here are not freed. Their decimal text is
                // stored in the tree rows.
                GetRootFolder(_PFFHandler, out RootFolder, out ErrorMessage);

                int ccnt = 0;
                // When ccnt reads as 0, no rows are added and Status is returned.
                GetNumberOfSubfolders(RootFolder, out ccnt, out ErrorMessage);
                for (int i = 0; i < ccnt; i++)
                {
                    String sGuid = System.Guid.NewGuid().ToString();

                    IntPtr sFolder = new IntPtr();
                    GetSubfolder(RootFolder, i, out sFolder, out ErrorMessage);
                    int ncount = 0;
                    GetNumberOfSubfolders(sFolder, out ncount, out ErrorMessage);
                    _ItemHandler = sFolder;
                    string sDisplayName = GetMapiStringValueOST(sFolder, Mapi.EntryTypes.DisplayName);
                    if (ncount > 0)
                    {
                        GetSubfoldersValuesOST(sFolder, sGuid);
                    }

                    string sContainerClass = GetMapiStringValueOST(sFolder, Mapi.EntryTypes.ContainerClass);

                    if (sContainerClass == null)
                    {
                        sContainerClass = "IPF.Note";
                    }

                    // The first top-level subfolder also adds the root node keyed by strRootPIDKey
                    // and named after the file. Every top-level subfolder is attached under
                    // strRootPID.
                    if (!bRootNodeAdded)
                    {
                        string[] sValues = new string[7];
                        sValues[0] = "";
                        sValues[1] = "";
                        sValues[2] = strRootPID;
                        sValues[3] = strRootPIDKey;
                        sValues[4] = "";
                        sValues[5] = "";
                        sValues[6] = "";
                        // The file name without its extension is passed as the last argument for
                        // the root node, while the row's own name field stays empty.
                        objClsMain.AddFoldersToTreeTable(ref sValues, "", "", WorkFileName);
                        bRootNodeAdded = true;
                    }
                    {
                        // This block runs for every top-level folder and uses the same column
                        // order as GetSubfoldersValuesOST.
                        string[] sValues = new string[7];
                        sValues[0] = "";
                        sValues[1] = "";
                        sValues[2] = sGuid;
                        sValues[3] = strRootPID;
                        sValues[4] = sFolder.ToString();
                        sValues[5] = sDisplayName;
                        sValues[6] = sContainerClass;
                        objClsMain.AddFoldersToTreeTable(ref sValues, "", "", "");
                        bSubFolderAdded = true;
                    }
                }
            }
            catch(Exception ex)
            {
                // The full text, stack trace included, is searched below, so a match can come from
                // a frame name as well as from the message.
                string sErr = ex.ToString();
                Util.WriteTrace("Error in GetFolderListFromOST : " + sErr);

                // A missing native module, or a failure inside the signature check, before any
                // folder was added sets the flag to show the VC++ runtime message.
                if ((sErr.ToLower().Contains("the specified module could not be found")) && (!bSubFolderAdded))
                {
                    ClsData.DisplayVCPlusRedistMsg = true;

                    return Status;
                }
                else if ((sErr.ToLower().Contains("checkfilesignature")) && (!bSubFolderAdded))
                {
                    ClsData.DisplayVCPlusRedistMsg = true;

                    return Status;
                }

            }

            // Once any top-level folder row exists, 0 is returned, even if the open step set
            // Status to 1.
            if (bSubFolderAdded)
            {
                return 0;
            }
            else
                return Status;
        }

        #endregion constructors

   
    }
}
