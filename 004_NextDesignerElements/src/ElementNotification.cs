using System;
using NextDesignerElements.Enums;
using NextDesignerElements.Interfaces;
using NextDesignerGeometry.Geometry;
using NextDesignerMathematics.Interfaces;
using Newtonsoft.Json;

namespace NextDesignerElements
{
    /// <summary>
    /// Element Notification
    /// </summary>
    public readonly struct ElementNotification : IHierarchyElement, IJsonConvertable, ICloneElementWithGuidOrWithout<ElementNotification>
    {
        /// <summary>
        /// Notification type
        /// </summary>
        public ElementNotificationType Type { get; }
        
        /// <summary>
        /// GUID
        /// </summary>
        public Guid Guid { get; }

        /// <summary>
        /// Parent GUID
        /// </summary>
        public Guid ParentGuid { get; }

        /// <summary>
        /// Element Notification instance initializer
        /// </summary>
        /// <param name="element"></param>
        /// <param name="type"></param>
        public ElementNotification(IHierarchyElement element, ElementNotificationType type)
        {
            // Every notification gets a fresh Guid, and its parent is the element it describes.
            Type = type;
            Guid = Guid.NewGuid();
            ParentGuid = element.Guid;
        }

        /// <summary>
        /// Element Notification instance initializer
        /// </summary>
        /// <param name="type"></param>
        /// <param name="guid"></param>
        /// <param name="parentGuid"></param>
        [JsonConstructor]
        public ElementNotification(ElementNotificationType type, Guid guid, Guid parentGuid)
        {
            // Used by JSON so that a notification keeps its stored identity on a round trip.
            Type = type;
            Guid = guid;
            ParentGuid = parentGuid;
        }

        /// <summary>
        /// Create a clone of this object
        /// </summary>
        /// <returns></returns>
        public ElementNotification Clone(bool createNewGuid = false)
        {
            Guid guid = createNewGuid ? Guid.NewGuid() : Guid;
            return new ElementNotification(Type, guid, ParentGuid);
        }

        /// <summary>
        /// Move
        /// </summary>
        /// <param name="translationVector"></param>
        public void Move(Vector translationVector)
        {

        }

        public string ToJson()
        {
            var result = JsonConvert.SerializeObject(this);
            return result;
        }

        public static ElementNotification FromJson(string jsonString)
        {
            var result = JsonConvert.DeserializeObject<ElementNotification>(jsonString);
            return result;
        }

        /// <summary>
        /// Compares only type and parent, so two notifications about the same issue on the same
        /// element are equal.
        /// </summary>
        public bool EqualsWithoutGuid(ElementNotification another)
        {
            if (Type != another.Type)
            {
                return false;
            }
            if (ParentGuid != another.ParentGuid)
            {
                return false;
            }
            return true;
        }
    }
}
