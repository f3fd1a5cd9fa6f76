/*
 * Converts objects to JSON text and back with DataContractJsonSerializer, using UTF-8 in both
 * directions so the output of one method feeds the other for the same T.
 */
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace TSBClasses.CustomSerializer
{
    public static class TsbJson
    {
        /// <summary>
        /// Json変換メソッド
        /// </summary>
        /// <typeparam name="T">オブジェクトのクラス</typeparam>
        /// <param name="obj">変換するインスタンス</param>
        /// <returns>Json文字列</returns>
        public static string ConvertTypeToJsonString<T>(T obj)
        {
            string json;
            using (var ms = new MemoryStream())
            {
                // The contract comes from the static type T, not from the runtime type of obj.
                var serializer = new DataContractJsonSerializer(typeof(T));
                serializer.WriteObject(ms, obj);
                // ToArray copies only the bytes written, so the later Close does not affect them.
                var data = ms.ToArray();
                ms.Close();
                json = Encoding.UTF8.GetString(data, 0, data.Length);
            }
            return json;
        }

        /// <summary>
        /// Jsonからインスタンスを生み出す
        /// </summary>
        /// <typeparam name="T">オブジェクトのクラス</typeparam>
        /// <param name="json">Json文字列</param>
        /// <returns>インスタンス</returns>
        public static T ConvertJsonStringToType<T>(string json)
        {
            T instance;

            // A null json makes GetBytes throw ArgumentNullException before any reading.
            using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                var serializer = new DataContractJsonSerializer(typeof(T));

                instance = (T)serializer.ReadObject(ms);
                ms.Close();

            }

            return instance;
        }

    }

}
