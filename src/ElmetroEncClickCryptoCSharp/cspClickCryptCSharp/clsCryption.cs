/*
 * Wraps a native crypto library so a caller can turn a string and password into Base64 ciphertext,
 * or turn such text back into plaintext. Each public method runs one whole native session on the
 * shared context field: initialize, set the password, transform the data, copy the result into
 * OutputData, free the native buffers, then release. Native results come back through out-pointers
 * and are rebuilt as .NET strings. When the encrypt or decrypt step reports an error, the code and
 * message still held in the context are shown in a message box and the result is null.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace cspClickCryptCSharp
{
    /// <summary>
    /// Holds one native context at a time. Each call initializes and releases it, so one instance
    /// should serve one call at a time.
    /// </summary>
    public class clsCryption
    {
        /// <summary>
        /// Result of the latest call. It is reset to null at the start of each call, so a run that
        /// fails returns null.
        /// </summary>
        private string OutputData;
        /// <summary>
        /// Opaque handle. initialize writes it through a pointer and release frees it; every other
        /// native call takes it by value.
        /// </summary>
        private unsafe void* context;

        #region DLL_INTERFACE_CRYPTO
        /// <summary>
        /// No CallingConvention is given here, so the marshaller uses the platform default (Winapi)
        /// instead of the Cdecl set on some other entries.
        /// </summary>
        [DllImport("IndvInfmCrypto.dll", EntryPoint = "initialize")]
        public extern static unsafe int initialize(void** context);

        [DllImport("IndvInfmCrypto.dll", EntryPoint = "release", CallingConvention = CallingConvention.Cdecl)]
        public extern static unsafe int release(void** context);

        /// <summary>
        /// The byte array is marshaled as a pointer to its first byte, so callers append a
        /// terminating zero to the password.
        /// </summary>
        [DllImport("IndvInfmCrypto.dll", EntryPoint = "setEncryptionPassword")]
        public extern static unsafe int setEncryptionPassword(void* context, byte[] password);

        [DllImport("IndvInfmCrypto.dll", EntryPoint = "getErrorCode", CallingConvention = CallingConvention.Cdecl)]
        public extern static unsafe int getErrorCode(void* context, int* err_code);

        [DllImport("IndvInfmCrypto.dll", EntryPoint = "getErrorMessage", CallingConvention = CallingConvention.Cdecl)]
        public extern static unsafe int getErrorMessage(void* context, char** err_code);

        /// <summary>
        /// The ciphertext buffer and its length come back through pointers. The buffer belongs to
        /// the native library and is handed back with free_memory.
        /// </summary>
        [DllImport("IndvInfmCrypto.dll", EntryPoint = "encryptDataWithKey")]
        public extern static unsafe int encryptDataWithKey(void* context, byte[] input_data, int input_length, char** output_data, int* output_length);

        [DllImport("IndvInfmCrypto.dll", EntryPoint = "decryptDataWithKey")]
        public extern static unsafe int decryptDataWithKey(void* context, char* input_data, int input_length, char** output_data, int* output_length);

        /// <summary>
        /// No output length is returned, so callers read the result up to its terminating zero.
        /// </summary>
        [DllImport("IndvInfmCrypto.dll", EntryPoint = "encodeBase64")]
        public extern static unsafe int encodeBase64(void* context, char* input_data, int input_length, char** output_data);

        /// <summary>
        /// Takes zero-terminated text and reports the decoded byte count, which the decrypt path
        /// passes on to decryptDataWithKey.
        /// </summary>
        [DllImport("IndvInfmCrypto.dll", EntryPoint = "decodeBase64")]
        public extern static unsafe int decodeBase64(void* context, byte[] input_data, char** output_data, int* output_length);

        [DllImport("IndvInfmCrypto.dll", EntryPoint = "setCertViewPolicy", CallingConvention = CallingConvention.Cdecl)]
        public extern static unsafe int setCertViewPolicy(void* context, byte[] cert_info);

        [DllImport("IndvInfmCrypto.dll", EntryPoint = "encryptDataWithCert", CallingConvention = CallingConvention.Cdecl)]
        public extern static unsafe int encryptDataWithCert(void* context, byte[] input_data, int input_length, char** output_data, int* output_length);

        [DllImport("IndvInfmCrypto.dll", EntryPoint = "decryptDataWithCert", CallingConvention = CallingConvention.Cdecl)]
        public extern static unsafe int decryptDataWithCert(void* context, char* input_data, int input_length, char** output_data, int* output_length);

        [DllImport("IndvInfmCrypto.dll", EntryPoint = "encryptDataWithSessionCert", CallingConvention = CallingConvention.Cdecl)]
        public extern static unsafe int encryptDataWithSessionCert(void* context, byte[] input_data, int input_length, char** output_data, int* output_length);

        [DllImport("IndvInfmCrypto.dll", EntryPoint = "decryptDataWithSessionCert", CallingConvention = CallingConvention.Cdecl)]
        public extern static unsafe int decryptDataWithSessionCert(void* context, char* input_data, int input_length, char** output_data, int* output_length);

        [DllImport("IndvInfmCrypto.dll", EntryPoint = "encryptFileWithKey", CallingConvention = CallingConvention.Cdecl)]
        public extern static unsafe int encryptFileWithKey(void* context, byte[] input_file_path, byte[] output_file_path);

        [DllImport("IndvInfmCrypto.dll", EntryPoint = "decryptFileWithKey", CallingConvention = CallingConvention.Cdecl)]
        public extern static unsafe int decryptFileWithKey(void* context, byte[] input_file_path, byte[] output_file_path);

        [DllImport("IndvInfmCrypto.dll", EntryPoint = "encryptFileWithCert", CallingConvention = CallingConvention.Cdecl)]
        public extern static unsafe int encryptFileWithCert(void* context, byte[] input_file_path, byte[] output_file_path);

        [DllImport("IndvInfmCrypto.dll", EntryPoint = "decryptFileWithCert", CallingConvention = CallingConvention.Cdecl)]
        public extern static unsafe int decryptFileWithCert(void* context, byte[] input_file_path, byte[] output_file_path);

        [DllImport("IndvInfmCrypto.dll", EntryPoint = "encryptFileWithSessionCert", CallingConvention = CallingConvention.Cdecl)]
        public extern static unsafe int encryptFileWithSessionCert(void* context, byte[] input_file_path, byte[] output_file_path);

        [DllImport("IndvInfmCrypto.dll", EntryPoint = "decryptFileWithSessionCert", CallingConvention = CallingConvention.Cdecl)]
        public extern static unsafe int decryptFileWithSessionCert(void* context, byte[] input_file_path, byte[] output_file_path);

        /// <summary>
        /// Frees a buffer the library allocated. It takes the address of the caller's pointer.
        /// </summary>
        [DllImport("IndvInfmCrypto.dll", EntryPoint = "free_memory")]
        public extern static unsafe int free_memory(char** buf);
        #endregion

        /// <summary>
        /// Returns the Base64 ciphertext left in OutputData, or null when encryption fails.
        /// </summary>
        public string encryptFromElmetroEncryption(string srcPassword, string srcString, string tappPath)
        {
            encryptWithKeyUsingWin32(srcPassword, srcString);
            return OutputData;
        }

        /// <summary>
        /// Returns the plaintext left in OutputData, or null when the password is empty or
        /// decryption fails.
        /// </summary>
        public string decryptFromElmetroEncryption(string srcPassword, string srcString, string tappPath)
        {
            decryptWithKeyUsingWin32(srcPassword, srcString);
            return OutputData;
        }

        private unsafe void encryptWithKeyUsingWin32(string srcPassword, string srcString)
        {
            int res_code = 0;
            OutputData = null;

            string password = srcPassword;
            string source_data = srcString;

            Encoding unicode = Encoding.Unicode;
            //////////////////////////////////////////////////////////////////////////////////////////////////////////////
            /////// initialize 
            //////////////////////////////////////////////////////////////////////////////////////////////////////////////
            fixed (void** p = &context)
            {
                // context is a field of a movable managed object, so its address is pinned with
                // fixed while initialize writes the new handle into it.
                res_code = initialize(p);
            }

            //////////////////////////////////////////////////////////////////////////////////////////////////////////////////
            // setEncryptionPassword : 대칭키 암호화를 위한 key set
            //////////////////////////////////////////////////////////////////////////////////////////////////////////////////
            char* strBuf = null;
            char* strEncodeBuf = null;

            int bufLength;
            byte[] tmpStr;
            byte[] setpwStr;
            // Encoding.Default bytes plus a trailing zero give the native side a terminated
            // password string.
            setpwStr = Encoding.Default.GetBytes(password + "\0");
            res_code = setEncryptionPassword(context, setpwStr);

            //////////////////////////////////////////////////////////////////////////////////////////////////////////////////
            // encryptDataWithKey : 대칭키 암호화 
            //////////////////////////////////////////////////////////////////////////////////////////////////////////////////

            tmpStr = Encoding.Default.GetBytes(source_data);
            // This is the byte count of the encoded text, not the string's character count; for
            // example, "abc" gives 3.
            int tmpLength = tmpStr.GetLength(0);
            res_code = encryptDataWithKey(context, tmpStr, tmpLength, &strBuf, &bufLength);
            // A non-zero code means failure. The error is read from the context here, before
            // release runs below.
            if (res_code != 0)
            {
                alarmErrorMessage();

            }
            else
            {
                // The binary ciphertext becomes Base64 text so it can be returned as a .NET
                // string.
                res_code = encodeBase64(context, strBuf, bufLength, &strEncodeBuf);

                // new String(char*) reads 16-bit chars up to the first zero char. The Unicode
                // round trip below then reinterprets those bytes with Encoding.Default.
                String temp = new String(strEncodeBuf);
                byte[] tempStr = unicode.GetBytes(temp);
                OutputData = Encoding.Default.GetString(tempStr);

                //////////////////////////////////////////////////////////////////////////////////////////////////////////////////
                /////// memory free
                //////////////////////////////////////////////////////////////////////////////////////////////////////////////////

                res_code = free_memory(&strBuf);
                // Both native buffers are freed only after their contents have been copied into
                // OutputData.
                res_code = free_memory(&strEncodeBuf);
            }

            fixed (void** p = &context)
            {
                // Release runs on the success path and the error path alike, and the next call
                // initializes a fresh context.
                res_code = release(p);
            }
        }

        private unsafe void decryptWithKeyUsingWin32(string srcPassword, string srcString)
        {
            int res_code = 0;
            OutputData = null;

            string password = srcPassword;
            //////////////////////////////////////////////////////////////////////////////////////////////////////////////
            /////// initialize 
            //////////////////////////////////////////////////////////////////////////////////////////////////////////////
            fixed (void** p = &context)
            {
                // Same pinning as in encryption. The context is created anew for this call.
                res_code = initialize(p);
            }


            //////////////////////////////////////////////////////////////////////////////////////////////////////////////////
            // setEncryptionPassword : 대칭키 암호화를 위한 key set
            //////////////////////////////////////////////////////////////////////////////////////////////////////////////////

            char* strBuf = null;
            char* strEncodeBuf = null;
            int bufLength = 0;
            int outbufLength = 0;

            byte[] setpwStr;

            setpwStr = Encoding.Default.GetBytes(password + "\0");
            // An empty password shows a message box and skips all native work except release,
            // which leaves OutputData null.
            if (password == "")
            {
                MessageBox.Show("비밀번호를 입력 해 주세요", "C# test program");
            }
            else
            {
                res_code = setEncryptionPassword(context, setpwStr);


                //////////////////////////////////////////////////////////////////////////////////////////////////////////////////
                // decryptDataWithKey : 대칭키 복호화 
                //////////////////////////////////////////////////////////////////////////////////////////////////////////////////
                byte[] mybyte = Encoding.Default.GetBytes(srcString + "\0");

                // The decoded bytes land in strEncodeBuf with their count in bufLength. Both feed
                // straight into decryption.
                res_code = decodeBase64(context, mybyte, &strEncodeBuf, &bufLength);
                res_code = decryptDataWithKey(context, strEncodeBuf, bufLength, &strBuf, &outbufLength);
                if (res_code != 0)
                {
                    alarmErrorMessage();
                }
                else
                {
                    // The plaintext may contain zero bytes, so exactly outbufLength bytes are
                    // copied instead of reading to a terminator.
                    byte[] tempStr = new byte[outbufLength];
                    Marshal.Copy((IntPtr)strBuf, tempStr, 0, outbufLength);

                    OutputData = Encoding.Default.GetString(tempStr);
                    res_code = free_memory(&strBuf);
                }
                // The decoded buffer is freed whether or not decryption succeeded. strBuf is freed
                // only on success, where it was filled.
                res_code = free_memory(&strEncodeBuf);
            }

            fixed (void** p = &context)
            {
                res_code = release(p);
            }
        }


        /// <summary>
        /// Must run while context is still initialized, because the error code and message are read
        /// from it.
        /// </summary>
        private unsafe void alarmErrorMessage()
        {
            char* strBuf = null;
            int errorCode = 0;
            string strErrorCode = "";
            string errorMessage = "";

            Encoding unicode = Encoding.Unicode;

            getErrorCode(context, &errorCode);
            getErrorMessage(context, &strBuf);

            //char->String으로 바꾸엇다가 다시 byte배열로
            string temp = new string(strBuf);
            byte[] tmpStr = unicode.GetBytes(temp);
            errorMessage = Encoding.Default.GetString(tmpStr);

            strErrorCode = System.Convert.ToString(errorCode);
            // The message text goes in the dialog body and the numeric code goes in its title.
            System.Windows.Forms.MessageBox.Show("에러 메시지" + errorMessage, "에러 코드 : " + strErrorCode);
        }

    }
}
