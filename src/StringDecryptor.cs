/// <summary>
/// Turns an encoded string back into text by XOR, using bytes from a resource embedded in this
/// assembly together with a caller's key. Decrypt forwards to one shared Decryptor, whose static
/// setup gets the resource name from GetResourceName and loads the key bytes once.
/// </summary>
internal sealed class StringDecryptor
{
    public static string Decrypt(string text, int key)
    {
        return global::StringDecryptor.Decryptor.Instance.Decrypt(text, key);
    }
    public static string GetResourceName()
    {
        char[] chars = "ÝèÚþ".ToCharArray();
        int index = chars.Length;
        // Walks the literal from its end, XORing each visited char with one fixed value to build
        // the resource name.
        while ((index = index - unchecked((-(-1936013408) >> 3) - 549390453 + 102473389 - -204915389)) >= unchecked(-(-354990994 - -354990994)))
        {
            chars[index] = (char)(chars[index] ^ unchecked(-(-369800748) + -369800606));
        }
        return new string(chars);
    }
    private sealed class Decryptor
    {
        private static readonly StringDecryptor.ResourceNameProvider resourceNameProvider;

        public static readonly StringDecryptor.Decryptor Instance;

        private byte[] keyBytes;

        static Decryptor()
        {
            resourceNameProvider = new StringDecryptor.ResourceNameProvider(global::StringDecryptor.GetResourceName);
            // Instance must be created after resourceNameProvider is set, because the constructor
            // invokes it.
            Instance = new StringDecryptor.Decryptor();
        }

        private Decryptor()
        {
            System.IO.Stream stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceNameProvider.Invoke());
            // Key bytes are read only when this test, which depends on whether the stream was
            // found, yields zero.
            if ((stream == null ? unchecked(1101091180 - 684139744) ^ 416951437 : unchecked(496023421 + -678931711) ^ -182908290) == 0)
            {
                keyBytes = new byte[-178903281 ^ -178903265];
                stream.Read(keyBytes, unchecked(~-264553343 - 264553342), keyBytes.Length);
            }
        }

        public string Decrypt(string text, int key)
        {
            int index = text.Length;
            char[] chars = text.ToCharArray();
            while ((index = index - ~(unchecked(698345901 - 618852095) ^ -79493808)) >= unchecked(~(-544293028 ^ 95360313) + -635327898) << 4)
            {
                // XORs each visited char with a masked-key byte ORed with the key, so the same key
                // undoes it.
                chars[index] = (char)(chars[index] ^ (keyBytes[key & unchecked(~967356460 + 214206082 + 569737431 - -183412963)] | key));
            }
            return new string(chars);
        }
    }

    private delegate string ResourceNameProvider();
}
