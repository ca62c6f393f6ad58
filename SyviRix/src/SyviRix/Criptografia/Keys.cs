/*
 * Holds a key string and an IV string, as produced by AES.GenerateKeys.
 */
namespace SyviRix.Criptografia
{
    public struct Keys
    {
        public string key;
        public string iv;

        public Keys(string key, string iv)
        {
            this.key = key;
            this.iv = iv;
        }
    }
}
