// Stand-in for Unity's Android bridge (AndroidJavaObject, AndroidJavaClass): there is no Java VM, so every object answers "not available"
// (calls return false/null/0), except java.util.Locale, whose default locale is the host's culture, and the activity's billing
// methods, which the Google Play billing stand-in (stubs/GooglePlayBilling) answers.
using System.Globalization;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        protected readonly string className;
        internal AndroidJavaObject(string className) { this.className = className; }

        public void Call(string methodName, params object[] args) { GooglePlayBilling.PlayBilling.TryCall(className, methodName, args, out _); }
        public T Call<T>(string methodName, params object[] args) => GooglePlayBilling.PlayBilling.TryCall(className, methodName, args, out object r) ? (T)r : (T)Answer(methodName, typeof(T));
        public T CallStatic<T>(string methodName, params object[] args) => (T)Answer(methodName, typeof(T));
        public T GetStatic<T>(string fieldName) => (T)Answer(fieldName, typeof(T));

        private object Answer(string member, System.Type type)
        {
            var culture = CultureInfo.CurrentCulture.Name == "" ? new CultureInfo("en-US") : CultureInfo.CurrentCulture;
            string locale = className == "java/util/Locale" || className == "java.util.Locale" ? member : null;
            switch (locale)
            {
                case "getDefault": return new AndroidJavaObject("java/util/Locale");
                case "toString": return culture.Name.Replace('-', '_');
                case "getLanguage": return culture.TwoLetterISOLanguageName;
                case "getCountry": return culture.Name.Contains('-') ? new RegionInfo(culture.Name).TwoLetterISORegionName : "";
            }
            if (type == typeof(AndroidJavaObject)) return new AndroidJavaObject(member);
            return type.IsValueType ? System.Activator.CreateInstance(type) : null;
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
