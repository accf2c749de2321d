/*
 * Converts a List of BoxColliderData to and from one flat JSON array with Json.NET, seven values
 * per entry: center x, y, z, then size x, y, z, then the isTrigger flag. ReadJson consumes values
 * in exactly the order WriteJson writes them.
 */
using System.Collections.Generic;
using System;
using Newtonsoft.Json;
using UnityEngine;

public class BoxColliderDataListJsonConverter : JsonConverter {
	public override void WriteJson( JsonWriter writer, object value, JsonSerializer serializer ) {
		List <BoxColliderData> boxColliderDatas = ( List <BoxColliderData> )value;
		writer.WriteStartArray();
		for( int i = 0; i < boxColliderDatas.Count; i++ ) {
			BoxColliderData b = boxColliderDatas[i];
			writer.WriteValue( b.center.x );
			writer.WriteValue( b.center.y );
			writer.WriteValue( b.center.z );
			writer.WriteValue( b.size.x );
			writer.WriteValue( b.size.y );
			writer.WriteValue( b.size.z );
			writer.WriteValue( b.isTrigger );
		}
		writer.WriteEndArray();
	}

	public override object ReadJson( JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer ) {
		List <BoxColliderData> boxColliderDatas = new List <BoxColliderData> ();
		reader.Read();
		// Each pass reads one group of seven and ends on the next group's first value or on
		// EndArray, so entries are found only by position, with no separators between them.
		while( reader.TokenType != JsonToken.EndArray ) {
			BoxColliderData b;
			float x = Convert.ToSingle( reader.Value );
			reader.Read();
			float y = Convert.ToSingle( reader.Value );
			reader.Read();
			float z = Convert.ToSingle( reader.Value );
			reader.Read();
			Vector3 center = new Vector3( x, y, z );
			// x, y and z are reused for the size once the center vector has taken their values.
			x = Convert.ToSingle( reader.Value );
			reader.Read();
			y = Convert.ToSingle( reader.Value );
			reader.Read();
			z = Convert.ToSingle( reader.Value );
			reader.Read();
			Vector3 size = new Vector3( x, y, z );
			bool isTrigger = Convert.ToBoolean( reader.Value );
			reader.Read();
			b = new BoxColliderData( center, size, isTrigger );
			boxColliderDatas.Add( b );
		}
		return boxColliderDatas;
	}

	public override bool CanConvert( Type objectType ) {
		return( objectType == typeof( List <BoxColliderData> ));
	}
}
