/*
 * Carries the details of one store: ids, name, description, images, address, phones, contact names
 * and numbers, area and type data, upload limits, a creation time and position values. Every
 * member is a private field with a get/set property that only reads or writes it, so the object
 * can be filled property by property. Unlike most classes beside it, KtvInfo is not marked
 * [Serializable], so binary serialization of it fails, while property-based serializers still
 * work.
 */
namespace Cloud.ShowModels.Json
{
    public class KtvInfo
    {
        /// <summary>
        /// Underscore-prefixed and unprefixed fields are mixed. Outside code sees only the public
        /// properties, so either field naming can change without affecting callers.
        /// </summary>
        int _storeid;
        int _storeparentid;
        string _storename;
        string _storedesc;
        string _storeimg;
        string _shopfrontimg;
        string _shopfrontimgsize;
        string _storemanger;
        string _storeareaclass;
        string _storeaddress;
        string _storephone;
        /// <summary>
        /// Numeric fields default to 0, strings to null and _storestate to false until set.
        /// </summary>
        int _storetype;
        /// <summary>
        /// The creation time is kept as a string, so no date parsing or validation happens here.
        /// </summary>
        string _storecreatetime;
        bool _storestate;
        int _orderstr;
        string _recommendimg;
        int _storeuploadcount;
        /// <summary>
        /// _islimitupload is an int rather than a bool, so any integer is stored as given.
        /// </summary>
        int _islimitupload;
        string _storedog;
        string _storeactivitynavigation;
        string hostaddress;
        string ktvqp;
        string ktvjp;
        string reserveTel;
        string jishuName1;
        string jishuMobile1;
        string jishuName2;
        string jishuMobile2;
        /// <summary>
        /// jd and wd are float, which holds about seven significant digits; values needing more
        /// precision are rounded on assignment.
        /// </summary>
        float jd;
        float wd;
        string province;
        string city;
        string country;
        /// <summary>
        /// storeAreaID is separate from the string _storeareaclass, and nothing links the two.
        /// </summary>
        int storeAreaID;

        /// <summary>
        /// The two JishuName and JishuMobile pairs, 1 and 2, are independent properties, so filling
        /// one pair does not require the other.
        /// </summary>
        public string JishuMobile2
        {
            get { return jishuMobile2; }
            set { jishuMobile2 = value; }
        }

        public string JishuName2
        {
            get { return jishuName2; }
            set { jishuName2 = value; }
        }

        public string JishuMobile1
        {
            get { return jishuMobile1; }
            set { jishuMobile1 = value; }
        }

        public string JishuName1
        {
            get { return jishuName1; }
            set { jishuName1 = value; }
        }

        public string Ktvjp
        {
            get { return ktvjp; }
            set { ktvjp = value; }
        }

        public string Ktvqp
        {
            get { return ktvqp; }
            set { ktvqp = value; }
        }

        public string Hostaddress
        {
            get { return hostaddress; }
            set { hostaddress = value; }
        }

        public string StoreActivityNavigation
        {
            get { return _storeactivitynavigation; }
            set { _storeactivitynavigation = value; }
        }

        public string StoreDog
        {
            get { return _storedog; }
            set { _storedog = value; }
        }

        public int IsLimitUpload
        {
            get { return _islimitupload; }
            set { _islimitupload = value; }
        }

        public int StoreUploadCount
        {
            get { return _storeuploadcount; }
            set { _storeuploadcount = value; }
        }

        public string RecommendImg
        {
            get { return _recommendimg; }
            set { _recommendimg = value; }
        }

        public int OrderStr
        {
            get { return _orderstr; }
            set { _orderstr = value; }
        }

        public string StoreCreateTime
        {
          get { return _storecreatetime; }
          set { _storecreatetime = value; }
        }

        public int StoreType
        {
          get { return _storetype; }
          set { _storetype = value; }
        }

        public string StoreAreaClass
        {
          get { return _storeareaclass; }
          set { _storeareaclass = value; }
        }

        public string ShopFrontImgSize
        {
            get { return _shopfrontimgsize; }
            set { _shopfrontimgsize = value; }
        }

        public string ShopFrontImg
        {
            get { return _shopfrontimg; }
            set { _shopfrontimg = value; }
        }

        public int StoreId
        {
            get { return _storeid; }
            set { _storeid = value; }
        }

        public int StoreParentId
        {
          get { return _storeparentid; }
          set { _storeparentid = value; }
        }

        public string StoreName
        {
          get { return _storename; }
          set { _storename = value; }
        }

        public string StoreAddress
        {
          get { return _storeaddress; }
          set { _storeaddress = value; }
        }

        /// <summary>
        /// StoreManger keeps that spelling in its public name, so any mapping by name must use it
        /// as written.
        /// </summary>
        public string StoreManger
        {
          get { return _storemanger; }
          set { _storemanger = value; }
        }

        public string StorePhone
        {
          get { return _storephone; }
          set { _storephone = value; }
        }

        /// <summary>
        /// ReserveTel is stored apart from StorePhone, so setting one leaves the other unchanged.
        /// </summary>
        public string ReserveTel
        {
            get { return reserveTel; }
            set { reserveTel = value; }
        }

        public string StoreDesc
        {
          get { return _storedesc; }
          set { _storedesc = value; }
        }

        public string StoreImg
        {
          get { return _storeimg; }
          set { _storeimg = value; }
        }

        public bool StoreState
        {
          get { return _storestate; }
          set { _storestate = value; }
        }

        /// <summary>
        /// Jd and Wd expose the float fields directly, with no range check.
        /// </summary>
        public float Jd {
            get { return jd; }
            set { jd = value; }
        }

        public float Wd {
            get { return wd; }
            set { wd = value; }
        }

        public string Province {
            get { return province; }
            set { province = value; }
        }

        public string City {
            get { return city; }
            set { city = value; }
        }

        public string Country {
            get { return country; }
            set { country = value; }
        }

        public int StoreAreaID {
            get { return storeAreaID; }
            set { storeAreaID = value; }
        }
    }
}
