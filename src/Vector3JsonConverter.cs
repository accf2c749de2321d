using System;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Writes one vector as a flat array of three numbers in x, y, z order.
/// </summary>
public class Vector3JsonConverter : JsonConverter {
	public override void WriteJson( JsonWriter writer, object value, JsonSerializer serializer ) {
		Vector3 v = ( Vector3 )value;
		writer.WriteStartArray();
		writer.WriteValue( v.x );
		writer.WriteValue( v.y );
		writer.WriteValue( v.z );
		writer.WriteEndArray();
	}

	public override object ReadJson( JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer ) {
		reader.Read();
		float x = Convert.ToSingle( reader.Value );
		reader.Read();
		float y = Convert.ToSingle( reader.Value );
		reader.Read();
		float z = Convert.ToSingle( reader.Value );
		// Leaves the reader on the end array token.
		reader.Read();
		return new Vector3( x, y, z );
	}

	public override bool CanConvert( Type objectType ) {
		return( objectType == typeof( Vector3 ));
	}
}
