/*
 * Wraps data in a framed envelope, unwraps it again, and signs data with an RSA key located
 * through registry settings. SignData writes length-prefixed fields in a fixed order, and
 * unSignData reads them back in that same order. When the marker is absent, unSignData returns its
 * input untouched, which is what lets AES.Decrypt and RSA.Decrypt call it on any input. Neither
 * method transforms the payload; the envelope only adds header fields around it.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.IO;
using Microsoft.Win32;

namespace SyviRix.Criptografia
{
    public class Sign
    {
        /// <summary>
        /// Marks an envelope. Its 19 UTF-8 bytes plus the 4-byte length prefix mean unSignData only
        /// parses inputs longer than 23 bytes.
        /// </summary>
        public const string mstr_ID_MENSAJE = "I&D Message Package";

        #region " Metodos "
        public byte[] SignData(byte[] Input, string Destinatario, string Remitente, string keyPublic, string keyPair, bool Cifrado, ref string Error)
        {
            byte[] result = Input;
            using (System.IO.MemoryStream Mensaje = new System.IO.MemoryStream())
            {
                using (System.IO.BinaryWriter bw = new System.IO.BinaryWriter(Mensaje, Encoding.UTF8))
                {
                    using (System.IO.BinaryReader br = new System.IO.BinaryReader(Mensaje, Encoding.UTF8))
                    {
                        System.Text.UTF8Encoding encoder = new System.Text.UTF8Encoding();
                        try
                        {
                            // The layout is: marker, recipient and sender, each as an int32 length
                            // plus bytes; two booleans; then key, pair and payload, each
                            // length-prefixed. BinaryWriter writes each int32 little-endian and
                            // each bool as one byte, and an empty field gets only its length.
                            bw.Write(encoder.GetBytes(mstr_ID_MENSAJE).Length);
                            bw.Write(encoder.GetBytes(mstr_ID_MENSAJE));
                            bw.Write(encoder.GetBytes(Destinatario).Length);
                            if (encoder.GetBytes(Destinatario).Length != 0)
                                bw.Write(encoder.GetBytes(Destinatario));
                            bw.Write(encoder.GetBytes(Remitente).Length);
                            if (encoder.GetBytes(Remitente).Length != 0)
                                bw.Write(encoder.GetBytes(Remitente));
                            bw.Write(Cifrado); // Cifrado
                            // The second flag is always true, and unSignData reads both flags only
                            // to discard them.
                            bw.Write(true);

                            bw.Write(encoder.GetBytes(keyPublic).Length);
                            if (encoder.GetBytes(keyPublic).Length != 0)
                                bw.Write(encoder.GetBytes(keyPublic));
                            bw.Write(encoder.GetBytes(keyPair).Length);
                            if (encoder.GetBytes(keyPair).Length != 0)
                                bw.Write(encoder.GetBytes(keyPair));
                            bw.Write(Input.Length);
                            if (Input.Length != 0)
                                bw.Write(Input);

                            // The writer and reader share one stream, so rewinding it lets the
                            // reader copy out everything just written.
                            br.BaseStream.Position = 0;
                            result = br.ReadBytes(Convert.ToInt32(Mensaje.Length));
                        }
                        catch (Exception Ex)
                        {
                            // On failure, such as a null string argument, result still holds the
                            // original Input.
                            Error = Ex.Message;
                        }
                    }
                }
            }
            return result;
        }

        public byte[] unSignData(byte[] Input, ref string Error)
        {
            using (System.IO.MemoryStream Mensaje = new System.IO.MemoryStream())
            {
                using (System.IO.BinaryWriter bw = new System.IO.BinaryWriter(Mensaje, Encoding.UTF8))
                {
                    using (System.IO.BinaryReader br = new System.IO.BinaryReader(Mensaje, Encoding.UTF8))
                    {
                        System.Text.UTF8Encoding encoder = new System.Text.UTF8Encoding();
                        int PosBase = encoder.GetBytes(mstr_ID_MENSAJE).Length;
                        string Destinatario = string.Empty;
                        string Remitente = string.Empty;
                        try
                        {
                            // Input is copied into the stream and rewound so the BinaryReader can
                            // parse it from the start.
                            bw.Write(Input);
                            br.BaseStream.Position = 0;
                            if (Input.Length > (PosBase + 4))
                            {
                                int i32Len = br.ReadInt32();

                                // A different leading length or marker text means the data is not
                                // framed, so it is returned as it is.
                                if (i32Len != PosBase)
                                    return Input;

                                if (!encoder.GetString(br.ReadBytes(i32Len)).Equals(mstr_ID_MENSAJE))
                                    return Input;

                                i32Len = br.ReadInt32();
                                if (i32Len > 0)
                                    Destinatario = encoder.GetString(br.ReadBytes(i32Len));
                                i32Len = br.ReadInt32();
                                if (i32Len > 0)
                                    Remitente = encoder.GetString(br.ReadBytes(i32Len));

                                // The flags, key and pair are read only to move the position
                                // forward; their values are thrown away.
                                br.ReadBoolean();
                                br.ReadBoolean();

                                i32Len = br.ReadInt32();
                                if (i32Len > 0)
                                    encoder.GetString(br.ReadBytes(i32Len));
                                i32Len = br.ReadInt32();
                                if (i32Len > 0)
                                    encoder.GetString(br.ReadBytes(i32Len));
                                i32Len = br.ReadInt32();
                                // A zero-length payload leaves Input holding the whole envelope.
                                if (i32Len > 0)
                                    Input = br.ReadBytes(i32Len);
                            }
                            else
                                return Input;
                        }
                        catch (Exception Ex)
                        {
                            // A truncated envelope makes ReadInt32 throw, and the message goes to
                            // Error. Input is only replaced after the last read, so it comes back
                            // unchanged.
                            Error = Ex.Message;
                        }
                    }
                }
            }
            return Input;

        }

        public byte[] FirmarDatos(byte[] Input, bool lsCS, ref string Error)
        {
            try
            {
                // OpenSubKey returns null when the key is missing; the GetValue calls then throw
                // inside the try, which ends with Error set and a null result.
                RegistryKey Hive = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\IDCertificateStorage");
                CspParameters cspParams = new CspParameters();
                string KeyPublic = string.Empty;
                string KeyPair = string.Empty;

                if (lsCS)
                {
                    // With lsCS, the CSP key container named by the KeyRingSucursal value is
                    // opened with its signature key, and all parameters are exported, private ones
                    // included.
                    cspParams.KeyContainerName = Hive.GetValue("KeyRingSucursal").ToString();
                    cspParams.KeyNumber = (int)KeyNumber.Signature;
                    KeyPublic = new RSACryptoServiceProvider(cspParams).ToXmlString(true);
                }
                else
                {
                    // Otherwise the KeyRingCentral value names a certificate file. CertUtil
                    // converts that certificate's public key, and only public parameters are
                    // exported.
                    var converted = CertUtil.GetCertPublicKey(X509Certificate.CreateFromCertFile(Hive.GetValue("KeyRingCentral").ToString()));
                    KeyPublic = converted.ToXmlString(false);
                }

                RSA rsa = new RSA();

                // RSA.Encrypt signs the SHA-1 hash of Input. It reports failure through its ref
                // parameter, here the local KeyPair, so the caller then sees null with Error
                // unchanged.
                return rsa.Encrypt(Input, KeyPublic, ref KeyPair);
                
            }
            catch (Exception Ex)
            {
                Error = Ex.Message;
                return null;
            }
        }
        #endregion

    }
}
