/*
 * Generic envelope for an incoming message: a typed payload plus a message id and an
 * acknowledgement flag, read from the JSON keys "_msg_id_" and "_must_ack_".
 */
using Newtonsoft.Json;


namespace BELNEZA.Client
{
    public class MessageReceived<T>
    {
        public T payload;
        [JsonProperty("_msg_id_")]
        public string MessageId;
        [JsonProperty("_must_ack_")]
        public bool MustAck;

        public MessageReceived() 
        {
            
        }
    }
}
