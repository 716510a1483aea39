/*
 * Obtains the client's startup parameters, either from appSettings in debug mode or through a
 * challenge exchange with the native GetUser export of erp.dll. For the exchange it encrypts the
 * current time with a random 8-byte key1. It then appends a 24-byte block that interleaves key1
 * with the MD5 of that ciphertext, encrypts the result with a fixed key2 and passes it
 * Base64-encoded to GetUser. Decryption reverses the same layout on the reply: it removes key2,
 * rebuilds an 8-byte key from fixed positions in the trailing 24 bytes, and decrypts the rest into
 * a '|'-separated string. The parsed values are stored in AppUtil.ParamInfo and BillCenterSocket
 * for later use.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Globalization;
using ErpClient;
using ErpCommon;
using ErpCommon.Msg;
using System.Configuration;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace ErpClient
{
    /// <summary>
    /// 客户端与收银系统参数接口类
    /// </summary>
    public static class ClientGet
    {
        [DllImport("kernel32.dll")]
        static extern IntPtr LoadLibrary(string path);
        /// <summary>
        /// 客户端接收启动参数
        /// </summary>
        /// <param name="pFunK">加密字符串</param>
        /// <returns>场区|机台号|服务器INI|密文</returns>
        [DllImport("erp.dll")]
        private static extern string GetUser(string pFunK);

        /// <summary>
        /// 取出参数
        /// </summary>
        public static bool GetAppInitParameter(bool isDebug)
        {
            // Stays true on the debug path even when the config keys are missing, since those
            // values are stored without checks.
            bool flag = true;
            try
            {
                // Missing appSettings keys yield null here, and the method still returns true.
                if (isDebug)
                {
                    AppUtil.ParamInfo.PlaceCode = ConfigurationManager.AppSettings["place_code"];
                    AppUtil.ParamInfo.MachineNum = ConfigurationManager.AppSettings["machine_num"];
                    AppUtil.ParamInfo.UserNo = ConfigurationManager.AppSettings["user_no"];
                }
                else
                {
                    #region 启动参数
                    //声明key1长度为8个字节的数组，
                    byte[] dataKeys = new byte[8];

                    //利用随机数方式生成Key值
                    using (var rng = new System.Security.Cryptography.RNGCryptoServiceProvider())
                    {
                        // Each key byte is drawn separately and redrawn while it is 0 or 255, so
                        // every key1 byte lies in 1..254.
                        byte[] one = new byte[1];
                        for (int i = 0; i < 8; i++)
                        {
                            do
                            {
                                rng.GetBytes(one);
                            } while (one[0] == 0 || one[0] == 255);
                            dataKeys[i] = one[0];
                        }
                    }
                    LogWrite.WriteLine(string.Format("key1 随机8B ={0}", dataKeys));

                    //使用Key1进行系统时间加密
                    byte[] encrypt = SysDateDes(dataKeys);

                    LogWrite.WriteLine(string.Format("密文1 ={0}", encrypt));

                    //校验相应的数据密文1
                    byte[] checkValues = MD5.EncryptByte(encrypt);
                    LogWrite.WriteLine(string.Format("校验码1（固定长度16B） ={0}", checkValues));

                    //按特定格式重新构造校验码2
                    byte[] retAry = new byte[24];
                    // Layout of the 24-byte block: key1[0..7] sit at positions 11, 15, 6, 12, 8,
                    // 1, 16, 3, and MD5 bytes 0..15 fill the other sixteen positions in order.
                    // Decryption reads the key from these same positions, so both tables must
                    // change together.
                    retAry[0] = checkValues[0];
                    retAry[1] = dataKeys[5];
                    retAry[2] = checkValues[1];
                    retAry[3] = dataKeys[7];
                    retAry[4] = checkValues[2];
                    retAry[5] = checkValues[3];
                    retAry[6] = dataKeys[2];
                    retAry[7] = checkValues[4];
                    retAry[8] = dataKeys[4];
                    retAry[9] = checkValues[5];
                    retAry[10] = checkValues[6];
                    retAry[11] = dataKeys[0];
                    retAry[12] = dataKeys[3];
                    retAry[13] = checkValues[7];
                    retAry[14] = checkValues[8];
                    retAry[15] = dataKeys[1];
                    retAry[16] = dataKeys[6];
                    retAry[17] = checkValues[9];
                    retAry[18] = checkValues[10];
                    retAry[19] = checkValues[11];
                    retAry[20] = checkValues[12];
                    retAry[21] = checkValues[13];
                    retAry[22] = checkValues[14];
                    retAry[23] = checkValues[15];

                    LogWrite.WriteLine(string.Format("校验码2 ={0}", retAry));

                    //key2 byte[]数组
                    byte[] SrcKeys = Encoding.Default.GetBytes("KEY2HERE");
                    LogWrite.WriteLine(string.Format("Key2（固定长度8B） ={0}", SrcKeys));

                    // Ciphertext 1 comes first and the 24-byte block last; Decryption depends on
                    // the block being the final 24 bytes.
                    byte[] bAll = new byte[encrypt.Length + 24];
                    Array.Copy(encrypt, bAll, encrypt.Length);
                    Array.Copy(retAry, 0, bAll, encrypt.Length, 24);

                    byte[] encrypt2 = Des.DesEncryptByte(bAll, SrcKeys);
                    
                    LogWrite.WriteLine(string.Format("密文2 ={0}", encrypt2));

                    string srcVal64 = System.Convert.ToBase64String(encrypt2);

                    LogWrite.WriteLine(string.Format("发送给客户端加密字符串={0}", srcVal64));
                    // The native call's result is decrypted next; an exception from the call
                    // itself is caught below and makes the method return false.
                    string jiami = GetUser(srcVal64);
                    LogWrite.WriteLine(string.Format("获取客户端返回加密字符串={0}", jiami));
                    //解密 key2
                    string jiemi = Decryption(jiami);
                    // When Decryption fails it returns "", and "".Split('|') gives one element.
                    // The count check below then reports the error instead of an index exception.
                    string[] valArr = jiemi.Split('|');
                    LogWrite.WriteLine(string.Format("获取客户端返回解密字符串={0}", jiemi));



                    // Exactly six fields are required, but only fields 0, 2, 4 and 5 are read
                    // below.
                    if (valArr.Length != 6)
                    {
                        ErpMessageBox.Show("获取启动参数数目错误！", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        string errStr = string.Format("GetAppInitParameter()获取启动参数错误！参数数目={0},要求数目=6", valArr.Length);
                        LogWrite.WriteErrorLine(errStr);
                        return false;
                    }
                    else
                    {
                        // Field 0 must be a yyyyMMddHHmmss time within 30 seconds of the local
                        // clock, in either direction. A reply 20 seconds off passes, one 31
                        // seconds off fails, and a badly formatted value throws into the catch
                        // below.
                        TimeSpan ts = Convert.ToDateTime(DateTime.ParseExact(valArr[0], "yyyyMMddHHmmss", CultureInfo.CurrentCulture)).Subtract(DateTime.Now);
                        if (Math.Abs(ts.TotalSeconds) > 30)
                        {
                            ErpMessageBox.Show("获取启动参数时间错误！", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            LogWrite.WriteErrorLine("获取启动参数时间错误 时间相隔大于30秒");
                            return false;
                        }

                        BillCenterSocket.ServerIp = valArr[2];
                        // The port comes from config even on this path; a missing key gives
                        // Convert.ToInt32(null), which is 0.
                        BillCenterSocket.ServerPort = Convert.ToInt32(ConfigurationManager.AppSettings["server_port"]);
                        AppUtil.ParamInfo.MachineNum = valArr[4];
                        AppUtil.ParamInfo.UserNo = valArr[5];
                        LogWrite.WriteLine(string.Format("AppUtil.ParamInfo.UserNo ={0}", AppUtil.ParamInfo.UserNo));
                        
                    }
                    
                    #endregion

                }

            }
            catch (Exception pError)
            {
                // The message-box branches above return false directly, while any exception is
                // logged here and also yields false.
                string errMsg = string.Format("获取启动参数失败！ GetAppInitParameter ={0}", pError.Message);
                LogWrite.WriteErrorLine(pError.Source, errMsg);
                flag = false;
            }
            return flag;
        }
        /// <summary>
        /// 取出参数
        /// </summary>
        public static bool GetAppInitParameter1(bool isDebug)
        {
            // Behaves like GetAppInitParameter; the only difference is that the debug path assigns
            // a fixed user number instead of reading user_no.
            bool flag = true;
            try
            {
                if (isDebug)
                {
                    AppUtil.ParamInfo.PlaceCode = ConfigurationManager.AppSettings["place_code"];
                    AppUtil.ParamInfo.MachineNum = ConfigurationManager.AppSettings["machine_num"];
                    // Fixed value, so debug runs of this variant ignore the user_no key.
                    AppUtil.ParamInfo.UserNo = "11111111111";
                }
                else
                {
                    #region 启动参数
                    //声明key1长度为8个字节的数组，
                    byte[] dataKeys = new byte[8];

                    //利用随机数方式生成Key值
                    using (var rng = new System.Security.Cryptography.RNGCryptoServiceProvider())
                    {
                        byte[] one = new byte[1];
                        for (int i = 0; i < 8; i++)
                        {
                            do
                            {
                                rng.GetBytes(one);
                            } while (one[0] == 0 || one[0] == 255);
                            dataKeys[i] = one[0];
                        }
                    }
                    LogWrite.WriteLine(string.Format("key1 随机8B ={0}", dataKeys));

                    //使用Key1进行系统时间加密
                    byte[] encrypt = SysDateDes(dataKeys);

                    LogWrite.WriteLine(string.Format("密文1 ={0}", encrypt));

                    //校验相应的数据密文1
                    byte[] checkValues = MD5.EncryptByte(encrypt);
                    LogWrite.WriteLine(string.Format("校验码1（固定长度16B） ={0}", checkValues));

                    //按特定格式重新构造校验码2
                    byte[] retAry = new byte[24];
                    // Same key1 layout as in GetAppInitParameter; a layout change has to be made
                    // in both methods and in Decryption.
                    retAry[0] = checkValues[0];
                    retAry[1] = dataKeys[5];
                    retAry[2] = checkValues[1];
                    retAry[3] = dataKeys[7];
                    retAry[4] = checkValues[2];
                    retAry[5] = checkValues[3];
                    retAry[6] = dataKeys[2];
                    retAry[7] = checkValues[4];
                    retAry[8] = dataKeys[4];
                    retAry[9] = checkValues[5];
                    retAry[10] = checkValues[6];
                    retAry[11] = dataKeys[0];
                    retAry[12] = dataKeys[3];
                    retAry[13] = checkValues[7];
                    retAry[14] = checkValues[8];
                    retAry[15] = dataKeys[1];
                    retAry[16] = dataKeys[6];
                    retAry[17] = checkValues[9];
                    retAry[18] = checkValues[10];
                    retAry[19] = checkValues[11];
                    retAry[20] = checkValues[12];
                    retAry[21] = checkValues[13];
                    retAry[22] = checkValues[14];
                    retAry[23] = checkValues[15];

                    LogWrite.WriteLine(string.Format("校验码2 ={0}", retAry));

                    //key2 byte[]数组
                    byte[] SrcKeys = Encoding.Default.GetBytes("KEY2HERE");
                    LogWrite.WriteLine(string.Format("Key2（固定长度8B） ={0}", SrcKeys));

                    byte[] bAll = new byte[encrypt.Length + 24];
                    Array.Copy(encrypt, bAll, encrypt.Length);
                    Array.Copy(retAry, 0, bAll, encrypt.Length, 24);

                    byte[] encrypt2 = Des.DesEncryptByte(bAll, SrcKeys);

                    LogWrite.WriteLine(string.Format("密文2 ={0}", encrypt2));

                    string srcVal64 = System.Convert.ToBase64String(encrypt2);

                    LogWrite.WriteLine(string.Format("发送给客户端加密字符串={0}", srcVal64));
                    string jiami = GetUser(srcVal64);
                    LogWrite.WriteLine(string.Format("获取客户端返回加密字符串={0}", jiami));
                    //解密 key2
                    string jiemi = Decryption(jiami);
                    string[] valArr = jiemi.Split('|');
                    LogWrite.WriteLine(string.Format("获取客户端返回解密字符串={0}", jiemi));



                    if (valArr.Length != 6)
                    {
                        ErpMessageBox.Show("获取启动参数数目错误！", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        string errStr = string.Format("GetAppInitParameter()获取启动参数错误！参数数目={0},要求数目=6", valArr.Length);
                        LogWrite.WriteErrorLine(errStr);
                        return false;
                    }
                    else
                    {
                        // Same 30-second window check on field 0 as in GetAppInitParameter.
                        TimeSpan ts = Convert.ToDateTime(DateTime.ParseExact(valArr[0], "yyyyMMddHHmmss", CultureInfo.CurrentCulture)).Subtract(DateTime.Now);
                        if (Math.Abs(ts.TotalSeconds) > 30)
                        {
                            ErpMessageBox.Show("获取启动参数时间错误！", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            LogWrite.WriteErrorLine("获取启动参数时间错误 时间相隔大于30秒");
                            return false;
                        }

                        // Server address from field 2, machine number from field 4 and user number
                        // from field 5, as in GetAppInitParameter.
                        BillCenterSocket.ServerIp = valArr[2];
                        BillCenterSocket.ServerPort = Convert.ToInt32(ConfigurationManager.AppSettings["server_port"]);
                        AppUtil.ParamInfo.MachineNum = valArr[4];
                        AppUtil.ParamInfo.UserNo = valArr[5];
                        LogWrite.WriteLine(string.Format("AppUtil.ParamInfo.UserNo ={0}", AppUtil.ParamInfo.UserNo));

                    }

                    #endregion

                }

            }
            catch (Exception pError)
            {
                string errMsg = string.Format("获取启动参数失败！ GetAppInitParameter ={0}", pError.Message);
                LogWrite.WriteErrorLine(pError.Source, errMsg);
                flag = false;
            }
            return flag;
        }
        /// <summary>
        /// 系统时间加密
        /// </summary>
        private static byte[] SysDateDes(byte[] dataKeys)
        {
            //系统时间加密
            string time = DateTime.Now.ToString("yyyyMMddHHmmss");
            // The plaintext is the 14-character local time; its ciphertext and that ciphertext's
            // MD5 make up the challenge sent to GetUser.
            LogWrite.WriteLine(string.Format("system time ={0}", time));
            byte[] encrypt = Des.DesEncryptByte(time, dataKeys);
            return encrypt;

        }

        /// <summary>
        /// 解密
        /// </summary>
        public static string Decryption(string srcVal64)
        {
            // Returns "" on any failure, for example bad Base64, wrong key or too-short data, and
            // callers detect this through the field count.
            string s = "";
            try
            {
                //解密 key2
                byte[] mwb = Convert.FromBase64String(srcVal64);
                // Must be the same key2 bytes used when building the challenge, or the outer layer
                // will not decrypt.
                byte[] SrcKeys = Encoding.Default.GetBytes("KEY2HERE");
                Debug.WriteLine(string.Format("Key2 ={0}", SrcKeys));
                byte[] Des1 = Des.DesDecrypt(mwb, SrcKeys);
                //后24个字节
                byte[] Des2 = new byte[24];
                // If the decrypted data is shorter than 24 bytes the start index is negative and
                // Array.Copy throws, which is caught below.
                Array.Copy(Des1, (Des1.Length - 24), Des2, 0, 24);

                byte[] Des3 = new byte[Des1.Length - 24];
                Array.Copy(Des1, 0, Des3, 0, Des3.Length);

                byte[] key5 = new byte[8];
                // These positions invert the challenge layout: byte 11 holds key[0], 15 holds
                // key[1], 6 holds key[2], and so on to 3 holding key[7]. The remaining MD5
                // positions are not checked here.
                key5[0] = Des2[11];
                key5[1] = Des2[15];
                key5[2] = Des2[6];
                key5[3] = Des2[12];
                key5[4] = Des2[8];
                key5[5] = Des2[1];
                key5[6] = Des2[16];
                key5[7] = Des2[3];
                Des3 = Des.DesDecrypt(Des3, key5);
                // Decoded with the system default encoding, then split on '|' by the caller.
                s = Encoding.Default.GetString(Des3);
            }
            catch (Exception pError)
            {
                string errMsg = string.Format("解密启动参数发送错误！ Decryption ={0},错误源={1}", pError.Message,pError.Source);
                Debug.WriteLine(errMsg);
                LogWrite.WriteErrorLine(pError.Source, errMsg);
            }
            return s;
        }
    }
}
