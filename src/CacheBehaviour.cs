/*
 * Fills a component's fields by reflection when InitCache is called. A field marked with
 * ChildAttribute gets the GameObject, or a Component of the field's type, found at a path under
 * this transform. A field marked with IdxChildsAttribute gets the result of a generic SoldanexComp
 * helper. InitCacheCore handles base types before derived ones and returns true if any field on
 * the chain carried either attribute.
 */
using System.Reflection;
using UnityEngine;

//フィールド取得に使う
//CacheBehaviourを継承した時の独自初期化(GetComponentなど)
public abstract class CacheBehaviour : MonoBehaviour, IUseCacheField
{
	public Object GetCacheObject() { return this; }
	/// <summary>
	/// The recursion runs before this type's own fields are read, so base-class fields are filled
	/// first.
	/// </summary>
	bool InitCacheCore( System.Type component_type )
	{
		var base_component_type = component_type.BaseType;
		bool is_find = false;
		// Recursion stops at CacheBehaviour, so CacheBehaviour and its own bases are never
		// scanned.
		if ( base_component_type != null && base_component_type != typeof( CacheBehaviour ) )
		{
			is_find |= InitCacheCore( base_component_type );
		}
		System.Reflection.FieldInfo[] field_info_array = component_type.GetFields
		(
			BindingFlags.Public |
			BindingFlags.NonPublic |
			BindingFlags.Instance
		);
		// Both attribute checks run on every field, so a field marked with both is set twice, and
		// the IdxChilds result is the one that stays.
		foreach ( var fieldInfo in field_info_array )
		{
			is_find |= InitCacheChildAttribute( fieldInfo );
			is_find |= InitCacheIdxChildsAttribute( fieldInfo );
		}
		return is_find;
	}
	bool InitCacheIdxChildsAttribute( System.Reflection.FieldInfo field )
	{
		bool is_find = false;
		var attribute = System.Attribute.GetCustomAttribute( field, typeof( IdxChildsAttribute ) ) as IdxChildsAttribute;
		if ( attribute != null )
		{
			// The field's element type closes the generic helper over it.
			var element_type = field.FieldType.GetElementType();
			is_find = true;
			// When Num is above zero, GetIdxChilds gets a fixed count. Otherwise GetIdxChildsAll
			// gets the Need flag in that position instead.
			if ( attribute.Num > 0 )
			{
				// SoldanexComp's helpers are generic, so the method is looked up by name and closed
				// over the element type at runtime.
				var method = typeof( SoldanexComp ).GetMethod( "GetIdxChilds", BindingFlags.Static | BindingFlags.Public );        //C#ではstaticメソッドもGetMethodできる
				method = method.MakeGenericMethod( new System.Type[] { element_type } );
				object[] param_array = new object[] { transform, attribute.PathFormat, attribute.Num, attribute.StartIdx };
				var ret = method.Invoke( null, param_array );                   //C#ではstaticメソッドはinvokeでnull渡し
				field.SetValue( this, ret );
			} else
			{
				var method = typeof( SoldanexComp ).GetMethod( "GetIdxChildsAll", BindingFlags.Static | BindingFlags.Public );      //C#ではstaticメソッドもGetMethodできる
				method = method.MakeGenericMethod( new System.Type[] { element_type } );
				object[] param_array = new object[] { transform, attribute.PathFormat, attribute.Need, attribute.StartIdx };
				var ret = method.Invoke( null, param_array );                   //C#ではstaticメソッドはinvokeでnull渡し
				field.SetValue( this, ret );
			}

		}
		return is_find;
	}

	bool InitCacheChildAttribute( System.Reflection.FieldInfo field )
	{
		bool is_find = false;
		var attribute = System.Attribute.GetCustomAttribute( field, typeof( ChildAttribute ) ) as ChildAttribute;
		if ( attribute != null )
		{
			is_find = true;
			Transform find_trans = null;
			// An empty Path binds the field to this component's own transform.
			if ( attribute.Path.Length > 0 )
			{
				if ( attribute.Need )
				{
					find_trans = SoldanexTrans.FindSafe( transform, attribute.Path );
				} else
				{
					find_trans = SoldanexTrans.Find( transform, attribute.Path );
				}
			} else
			{
				find_trans = transform;
			}
			if ( find_trans != null )
			{
				// Any field type that is neither a GameObject nor a Component is logged as an
				// error and left unchanged.
				if ( field.FieldType == typeof( UnityEngine.GameObject ) || field.FieldType.IsSubclassOf( typeof( UnityEngine.GameObject ) ) )
				{
					field.SetValue( this, find_trans.gameObject );
				} else if ( field.FieldType.IsSubclassOf( typeof( Component ) ) )
				{
					var get_component = find_trans.gameObject.GetComponent( field.FieldType );
					if ( get_component != null )
					{
						field.SetValue( this, get_component );
					} else
					{
						// A missing component is logged only when Need is set, but the field is
						// cleared to null either way.
						if ( attribute.Need )
						{
							Debug.LogErrorFormat( this, "{0} -> {1} のコンポーネント {2} が取得できませんでした。", name, attribute.Path, field.FieldType );
						}
						field.SetValue( this, null );
					}
				} else
				{
					Debug.LogErrorFormat( this, "{0} -> {1} の型 {2} がGameObjectでもComponentでもありません。", name, attribute.Path, field.FieldType );
				}
			}
		}
		return is_find;
	}

	public virtual bool InitCache()
	{
		var component_type = GetType();
		return InitCacheCore( component_type );
	}
}
