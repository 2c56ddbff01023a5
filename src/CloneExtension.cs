using Newtonsoft.Json;

namespace Beltetro
{
    public static class CloneExtension
    {
        private static readonly JsonSerializerSettings CloneSettings = new JsonSerializerSettings
        {
            // Collections that a constructor already creates are replaced, not appended to.
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        };

        /// <summary>
        /// Deep copy through a JSON round trip: members marked [JsonIgnore] are not copied, and a
        /// null source gives null.
        /// </summary>
        public static T CloneJson<T>(this T source)
        {
            if (ReferenceEquals(source, null))
                return default(T);

            var json = JsonConvert.SerializeObject(source, CloneSettings);
            return JsonConvert.DeserializeObject<T>(json, CloneSettings);
        }
    }
}
