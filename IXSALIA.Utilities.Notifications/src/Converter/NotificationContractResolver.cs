using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace IXSALIA.Utilities.Notifications.Converter
{
    /// <summary>
    /// Keeps a notification's JSON to the mail fields that travel and writes each MailAddress as
    /// its text: MailAddress has no default constructor, Encoding is abstract and Mono cannot set
    /// BodyTransferEncoding, so the rest of a MailMessage cannot be read back.
    /// </summary>
    public class NotificationContractResolver : DefaultContractResolver
    {
        public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { ContractResolver = new NotificationContractResolver() };

        private static readonly string[] MailFields = { "From", "To", "CC", "Bcc", "Subject", "Body", "IsBodyHtml" };

        protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
        {
            return base.CreateProperties(type, memberSerialization).Where(property => MailFields.Contains(property.PropertyName)).ToList();
        }

        protected override JsonConverter ResolveContractConverter(Type objectType)
        {
            return objectType == typeof(MailAddress) ? new MailAddressConverter() : base.ResolveContractConverter(objectType);
        }

        private class MailAddressConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(MailAddress);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteValue(value.ToString());
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                return reader.TokenType == JsonToken.Null ? null : new MailAddress((string)reader.Value);
            }
        }
    }
}
