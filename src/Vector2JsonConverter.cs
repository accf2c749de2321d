using System;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Writes one vector as a flat array of two numbers in x, y order.
/// </summary>
public class Vector2JsonConverter : JsonConverter {
	public override void WriteJson( JsonWriter writer, object value, JsonSerializer serializer ) {
		Vector2 v = ( Vector2 )value;
		writer.WriteStartArray();
		writer.WriteValue( v.x );
		writer.WriteValue( v.y );
		writer.WriteEndArray();
	}

	public override object ReadJson( JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer ) {
		reader.Read();
		float x = Convert.ToSingle( reader.Value );
		reader.Read();
		float y = Convert.ToSingle( reader.Value );
		// Leaves the reader on the end array token.
		reader.Read();
		return new Vector2( x, y );
	}

	public override bool CanConvert( Type objectType ) {
		return( objectType == typeof( Vector2 ));
	}
}
