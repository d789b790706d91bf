/*
 * Plain field container for an analytics event: a type plus six string and four integer slots.
 */
using UnityEngine;
using Newtonsoft.Json;

namespace BELNEZA.Client
{
    public class RedshiftAnalytics
    {
        public string eventType;
        public string str_1, str_2, str_3, str_4, str_5, str_6;
        public int num_1, num_2, num_3, num_4;
    }
}
