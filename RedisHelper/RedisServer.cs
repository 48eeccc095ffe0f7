/*
 * Wraps one StackExchange.Redis connection in typed helpers for strings, hashes, lists, sets, key
 * expiry and pub/sub on one numbered database. Every key-based method except GetDBAllKeys first
 * passes its key through AddSysCustomKey, then takes an IDatabase from GetRedisClient. Most values
 * are turned into JSON text with Json.NET on write and parsed back on read, so the typed getters
 * read what the matching writers stored. Many methods take an asy flag: a true value awaits the
 * async client call, and a false value makes the blocking call. The prefix in CustomKey is shared
 * state, so changing it redirects every later call on this instance. SubscribeAsync and
 * UnsubscribeAsync share a dictionary of wrapper delegates, so a subscription can be removed with
 * the same channel and handler it was added with.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using StackExchange.Redis;
using RedisHelper;
using Newtonsoft.Json;
using System.Threading.Tasks;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace RedisHelper
{
    /// <summary>
    /// Redis  开放方法
    /// </summary>
    public class RedisServer
    {
        /// <summary>
        /// Connection chosen once in the constructor; every database and subscriber handle this
        /// class uses comes from it.
        /// </summary>
        private ConnectionMultiplexer _conn;
        /// <summary>
        /// Maps each (channel, handler) pair passed to SubscribeAsync to the wrapper delegate
        /// actually registered with Redis. UnsubscribeAsync needs that exact wrapper instance,
        /// because a newly built lambda would not equal the registered one. It is a concurrent
        /// dictionary, so overlapping subscribe and unsubscribe calls can both use it.
        /// </summary>
        private readonly System.Collections.Concurrent.ConcurrentDictionary<(string, Action<string>), Action<RedisChannel, RedisValue>> _subscriptions = new System.Collections.Concurrent.ConcurrentDictionary<(string, Action<string>), Action<RedisChannel, RedisValue>>();
        /// <summary>
        /// Key prefix for this instance; while it is null, AddSysCustomKey falls back to
        /// RedisConnectionHelp.SysCustomKey.
        /// </summary>
        public string CustomKey;

        /// <summary>
        /// Database index passed to GetDatabase on every call; it is fixed at construction.
        /// </summary>
        private int DbNum { get; }

        private string ReadWriteHosts { get; }

        public RedisServer(int dbNum = 0) : this(dbNum, null)
        {
        }

        public RedisServer(int dbNum, string readWriteHosts)
        {
            // With null or whitespace hosts the shared RedisConnectionHelp.Instance connection is
            // used; otherwise the connection comes from
            // RedisConnectionHelp.GetConnectionMultiplexer for that host string. The parameterless
            // overload above selects database 0 on the shared connection.
            DbNum = dbNum;
            ReadWriteHosts = readWriteHosts;
            _conn = String.IsNullOrWhiteSpace(readWriteHosts) ? RedisConnectionHelp.Instance : RedisConnectionHelp.GetConnectionMultiplexer(readWriteHosts);
        }

        public void SetSysCustomKey(string customKey)
        {
            // Has the same effect as assigning CustomKey directly; only calls made afterwards see
            // the new prefix.
            CustomKey = customKey;
        }

        private string AddSysCustomKey(string oldKey)
        {
            // Builds the stored key by plain concatenation, with no separator added. For example,
            // with CustomKey "app:" the key "user" becomes "app:user".
            string prefixKey = CustomKey ?? RedisConnectionHelp.SysCustomKey;
            return prefixKey + oldKey;
        }

        public IDatabase GetRedisClient()
        {
            // Asks the held connection for a database handle for DbNum on each call; this class
            // caches no handle.
            return _conn.GetDatabase(DbNum);
        }

        public ISubscriber GetSubClient()
        {
            // Subscriber from the same connection, used by the publish and subscribe methods;
            // channel names are not prefixed.
            return _conn.GetSubscriber();
        }

        #region public 方法

        /// <summary>
        /// 获取数据库的key
        /// </summary>
        /// <param name="PrePattern"></param>
        /// <returns></returns>
        public async Task<List<string>> GetDBAllKeys(string PrePattern)
        {
            try
            {
                List<string> keyList = new List<string>();

                var redisClient = GetRedisClient();

                // Sends the raw KEYS command through ExecuteAsync on the selected database. The
                // pattern does not go through AddSysCustomKey, so PrePattern must include any
                // prefix, and the returned keys are the full stored names. For example, "user:"
                // becomes the pattern "user:*", while a null or blank PrePattern matches every key
                // in the database.
                var command = "keys";
                var pattern = "*";
                if (!string.IsNullOrWhiteSpace(PrePattern))
                {
                    pattern = PrePattern + "*";
                }

                var redResult = await redisClient.ExecuteAsync(command, pattern);
                // The reply is a multi-bulk array, which RedisResult converts to RedisKey[]; each
                // key is then turned into a string.
                var listred = ((RedisKey[])redResult).ToList();
                listred.ForEach(m => { keyList.Add(m.ToString()); });

                return keyList;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task<double> HashDecrement(string key, string field, double value = 1, bool asy = true)
        {
            // Subtracts value from a numeric hash field and returns the field's new value. A
            // missing key or field counts as 0, so decrementing a new field by 1 returns -1.
            double res = 0;
            try
            {
                key = AddSysCustomKey(key);
                var redisClient = GetRedisClient();
                if (asy)
                {
                    res = await redisClient.HashDecrementAsync(key, field, value);
                }
                else
                {
                    res = redisClient.HashDecrement(key, field, value);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return res;
        }

        public async Task<long> HashDelete(string key, RedisValue[] fields, bool asy = true)
        {
            // Removes the given fields from the prefixed hash and returns how many existed and
            // were removed; absent fields are not counted.
            long res = 0;
            try
            {
                key = AddSysCustomKey(key);
                var redisClient = GetRedisClient();
                if (asy)
                {
                    res = await redisClient.HashDeleteAsync(key, fields);
                }
                else
                {
                    res = redisClient.HashDelete(key, fields);
                }
            }
            catch (Exception ex)
            {
                res = 0;
                throw ex;
            }
            return res;
        }

        /// <summary>
        /// 读取
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <returns></returns>
        public async Task<T> HashGet<T>(string key, string field)
        {
            T res = default(T);
            try
            {
                key = AddSysCustomKey(key);
                var redisClient = GetRedisClient();
                RedisValue value1 = await redisClient.HashGetAsync(key, field);

                // A missing key or field gives a null RedisValue, which casts to a null string.
                // That case and an empty value both return default(T) without calling Json.NET.
                string value = (string)value1;
                if (string.IsNullOrEmpty(value))
                {
                    return res;
                }
                res = JsonConvert.DeserializeObject<T>(value);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return res;
        }

        public async Task<Dictionary<string, T>> HashGetAll<T>(string key)
        {
            Dictionary<string, T> dict = new Dictionary<string, T>();
            try
            {
                key = AddSysCustomKey(key);
                var redisClient = GetRedisClient();

                var queryResult = await redisClient.HashGetAllAsync(key);
                // A missing key yields no entries, so the result is an empty dictionary. Every
                // field value is parsed as JSON into T, so one field holding text that is not
                // valid JSON for T makes the whole call throw.
                foreach (var item in queryResult)
                {
                    dict.Add(item.Name.ToString(), JsonConvert.DeserializeObject<T>(item.Value.ToString()));
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return dict;
        }

        public async Task<double> HashIncrement(string key, string field, double value = 1, bool asy = true)
        {
            // Adds value to a numeric hash field and returns its new value; a missing field starts
            // at 0, so an increment of 2.5 on a new field returns 2.5.
            double res = 0;
            try
            {
                key = AddSysCustomKey(key);
                var redisClient = GetRedisClient();
                if (asy)
                {
                    res = await redisClient.HashIncrementAsync(key, field, value);
                }
                else
                {
                    res = redisClient.HashIncrement(key, field, value);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return res;
        }

        /// <summary>
        /// 写入
        /// </summary>
        /// <returns></returns>
        public async Task<bool> HashSetAsync<T>(string key, string field, T model, DateTime? expirtDate = null)
        {
            // Stores model as JSON in one field and returns true only when the field is new;
            // overwriting an existing field returns false.
            bool res = false;
            try
            {
                key = AddSysCustomKey(key);
                var redisClient = GetRedisClient();
                res = await redisClient.HashSetAsync(key, field, JsonConvert.SerializeObject(model));
                if (expirtDate.HasValue)
                {
                    // The expiry is set after the write with a blocking call, and it applies to
                    // the whole hash rather than this one field. ToUniversalTime treats a Local or
                    // Unspecified date as local time, and a date already past makes Redis delete
                    // the key.
                    redisClient.KeyExpire(key, expirtDate.Value.ToUniversalTime());
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return res;
        }

        public bool HashSet<T>(string key, string field, T model, DateTime? expirtDate = null)
        {
            // Blocking counterpart of HashSetAsync with the same JSON encoding, return value and
            // whole-key expiry.
            bool res = false;
            try
            {
                key = AddSysCustomKey(key);
                var redisClient = GetRedisClient();
                res = redisClient.HashSet(key, field, JsonConvert.SerializeObject(model));
                if (expirtDate.HasValue)
                {
                    redisClient.KeyExpire(key, expirtDate.Value.ToUniversalTime());
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return res;
        }

        public async Task<bool> KeyDelete(string key, bool asy = true)
        {
            // Deletes one prefixed key and returns true only if it existed.
            bool res = false;
            try
            {
                key = AddSysCustomKey(key);
                var redisClient = GetRedisClient();
                if (asy)
                {
                    res = await redisClient.KeyDeleteAsync(key);
                }
                else
                {
                    res = redisClient.KeyDelete(key);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return res;
        }

        private RedisKey[] ConvertRedisKeys(List<string> redisKeys)
        {
            // Relies on the implicit string-to-RedisKey conversion; a null list throws in Select
            // before any command is sent.
            return redisKeys.Select(redisKey => (RedisKey)redisKey).ToArray();
        }

        public async Task<long> KeyDelete(List<string> redisKeys, bool asy = true)
        {
            // Adapts a string list to the array overload below, which applies the prefix.
            return await KeyDelete(ConvertRedisKeys(redisKeys), asy);
        }

        public async Task<long> KeyDelete(RedisKey[] key, bool asy = true)
        {
            long res = 0;
            try
            {
                // Builds a prefixed copy, so the caller's array is left unchanged. Each RedisKey
                // converts to a string for AddSysCustomKey and the result converts back; for
                // example, "a" and "b" with prefix "app:" become "app:a" and "app:b".
                var newKey = new RedisKey[key.Length];
                for (int i = 0; i < key.Length; i++)
                {
                    newKey[i] = AddSysCustomKey(key[i]);
                }
                // A multi-key DEL returns the count of keys that existed. With the example above
                // and only "app:a" present, the result is 1.
                var redisClient = GetRedisClient();
                if (asy)
                {
                    res = await redisClient.KeyDeleteAsync(newKey);
                }
                else
                {
                    res = redisClient.KeyDelete(newKey);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return res;
        }

        /// <summary>  
        /// 指定key设置过期时间
        /// </summary>  
        /// <param name="key"></param>  
        /// <returns></returns>  
        public async Task<bool> KeyExpire(string key, DateTime expirtDate)
        {
            bool res = false;
            try
            {
                // Sets an absolute expiry on the prefixed key after converting the date to UTC, so
                // a Local or Unspecified DateTime is read as local time. Returns false when the
                // key does not exist.
                key = AddSysCustomKey(key);
                var redisClient = GetRedisClient();
                res = await redisClient.KeyExpireAsync(key, expirtDate.ToUniversalTime());
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return res;
        }

        public List<T> ListRange<T>(string key, int count)
        {
            List<T> list = new List<T>();
            try
            {
                key = AddSysCustomKey(key);
                var redisClient = GetRedisClient();
                // Reads the first count elements, indexes 0 to count - 1, so count 3 returns
                // elements 0, 1 and 2. Redis reads a negative stop index from the list's end, so
                // count 0 gives stop -1 and returns the whole list.
                var queryResult = redisClient.ListRange(key, 0, count - 1);
                foreach (var item in queryResult)
                {
                    // Each element must be JSON for T; elements written by ListRightPush with the
                    // same T meet this.
                    list.Add(JsonConvert.DeserializeObject<T>(item));
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return list;
        }

        public async Task<long> ListRemove(string key, string value, bool asy = true)
        {
            long res = 0;
            try
            {
                // Removes every element equal to value and returns how many were removed. The
                // value is compared as given, not serialized, so removing an item pushed by
                // ListRightPush needs its JSON text: a string abc pushed there is stored wrapped
                // in double quotes.
                key = AddSysCustomKey(key);
                var redisClient = GetRedisClient();
                if (asy)
                {
                    res = await redisClient.ListRemoveAsync(key, value);
                }
                else
                {
                    res = redisClient.ListRemove(key, value);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return res;
        }

        public async Task<long> ListLength(string key, bool asy = true)
        {
            long len = 0;
            try
            {
                // Returns the element count of the prefixed list, or 0 when the key does not
                // exist.
                key = AddSysCustomKey(key);
                var redisClient = GetRedisClient();
                if (asy)
                {
                    len = await redisClient.ListLengthAsync(key);
                }
                else
                {
                    len = redisClient.ListLength(key);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return len;
        }

        public async Task<T> ListLeftPop<T>(string key, DateTime? exiprtDate = null, bool asy = true)
        {
            T model;
            try
            {
                key = AddSysCustomKey(key);
                var redisClient = GetRedisClient();
                if (asy)
                {
                    var value1 = await redisClient.ListLeftPopAsync(key);
                    // An empty or missing list pops nothing, and default(T) is returned for it.
                    model = value1.IsNullOrEmpty ? default(T) : JsonConvert.DeserializeObject<T>(value1);
                }
                else
                {
                    var value2 = redisClient.ListLeftPop(key);
                    model = value2.IsNullOrEmpty ? default(T) : JsonConvert.DeserializeObject<T>(value2);
                }
                // The expiry is applied after the pop on both paths, through an awaited call even
                // when asy is false, and its result is ignored. If the pop emptied the list, Redis
                // has already removed the key, so the expiry call finds nothing to set.
                if (exiprtDate.HasValue)
                {
                    bool keyExpireResult = await redisClient.KeyExpireAsync(key, exiprtDate.Value.ToUniversalTime());
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return model;
        }

        public async Task<bool> ListRightPush<T>(string key, T model, DateTime? exiprtDate = null, bool asy = true)
        {
            long result = 0;
            try
            {
                key = AddSysCustomKey(key);
                // The model is stored as JSON text, the form that ListRange and ListLeftPop parse
                // back.
                string value = JsonConvert.SerializeObject(model);
                var redisClient = GetRedisClient();
                if (asy)
                {
                    result = await redisClient.ListRightPushAsync(key, value);
                }
                else
                {
                    result = redisClient.ListRightPush(key, value);
                }
                if (exiprtDate.HasValue)
                {
                    bool keyExpireResult = await redisClient.KeyExpireAsync(key, exiprtDate.Value.ToUniversalTime());
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // RPUSH returns the list's length after the push, which is at least 1 once an element
            // is added, so a completed push maps to true.
            if (result > 0)
            {
                return true;
            }
            return false;
        }

        public async Task<bool> ListRightPush<T>(string key, List<T> list, DateTime? exiprtDate = null, bool asy = true)
        {
            long result = 0;
            try
            {
                key = AddSysCustomKey(key);
                // All items are serialized first and sent as one multi-value push, so they land at
                // the tail in list order: pushing x and y onto a list holding a gives a, x, y.
                RedisValue[] values = new RedisValue[list.Count];
                int num = 0;
                foreach (T item in list)
                {
                    values[num++] = JsonConvert.SerializeObject(item);
                }
                var redisClient = GetRedisClient();
                if (asy)
                {
                    result = await redisClient.ListRightPushAsync(key, values);
                }
                else
                {
                    result = redisClient.ListRightPush(key, values);
                }
                if (exiprtDate.HasValue)
                {
                    bool keyExpireResult = await redisClient.KeyExpireAsync(key, exiprtDate.Value.ToUniversalTime());
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // The returned length covers the whole list, so true does not show how many items this
            // call added.
            if (result > 0)
            {
                return true;
            }
            return false;
        }

        public async Task<long> StringAppend(string key, string value, bool asy = true, DateTime? expireDate = null)
        {
            long res = 0;
            try
            {
                // Appends raw text, not JSON, to the prefixed string value and returns the new
                // length in bytes; a missing key starts empty, so appending "ab" to it returns 2.
                key = AddSysCustomKey(key);
                var redisClient = GetRedisClient();
                if (asy)
                {
                    res = await redisClient.StringAppendAsync(key, value);
                }
                else
                {
                    res = redisClient.StringAppend(key, value);
                }
                if (expireDate.HasValue)
                {
                    bool keyExpireResult = await redisClient.KeyExpireAsync(key, expireDate.Value.ToUniversalTime());
                }
            }
            catch (Exception ex)
            {
                res = 0;
                throw ex;
            }
            return res;
        }

        public async Task<double> StringDecrement(string key, double value = 1, bool asy = true, DateTime? expireDate = null)
        {
            double res = 0;
            try
            {
                // Subtracts value as a float from the prefixed string and treats a missing key as
                // 0, so the default value of 1 on a new key returns -1. The optional expiry is
                // applied afterwards, and each call that passes expireDate sets it again.
                key = AddSysCustomKey(key);
                var redisClient = GetRedisClient();
                if (asy)
                {
                    res = await redisClient.StringDecrementAsync(key, value);
                }
                else
                {
                    res = redisClient.StringDecrement(key, value);
                }
                if (expireDate.HasValue)
                {
                    bool keyExpireResult = await redisClient.KeyExpireAsync(key, expireDate.Value.ToUniversalTime());
                }
            }
            catch (Exception ex)
            {
                res = 0;
                throw ex;
            }
            return res;
        }

        public bool KeyExists(string key)
        {
            try
            {
                // Blocking existence check on the prefixed key.
                key = AddSysCustomKey(key);
                var redisClient = GetRedisClient();
                return redisClient.KeyExists(key);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task<bool> KeyExistsAsync(string key)
        {
            try
            {
                // Async form of KeyExists; the same prefix applies.
                key = AddSysCustomKey(key);
                var redisClient = GetRedisClient();
                return await redisClient.KeyExistsAsync(key);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task<T> StringGet<T>(string key)
        {
            T res = default(T);
            try
            {
                key = AddSysCustomKey(key);
                var redisClient = GetRedisClient();
                var value1 = await redisClient.StringGetAsync(key);

                // A missing key casts to a null string, so both missing and empty values return
                // default(T), such as 0 for int and null for reference types.
                string value = (string)value1;
                if (string.IsNullOrEmpty(value))
                {
                    return default(T);
                }
                res = JsonConvert.DeserializeObject<T>(value);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return res;
        }

        public async Task<List<T>> StringGetList<T>(string key)
        {
            List<T> res;
            try
            {
                key = AddSysCustomKey(key);
                var redisClient = GetRedisClient();
                var value1 = await redisClient.StringGetAsync(key);

                string value = (string)value1;
                // Unlike StringGet, a missing or empty value gives null rather than an empty list,
                // so callers must check for null. The stored text must be a JSON array, as
                // StringSetList writes it.
                if (string.IsNullOrEmpty(value))
                {
                    return null;
                }
                res = JsonConvert.DeserializeObject<List<T>>(value);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return res;
        }

        public async Task<double> StringIncrement(string key, double value = 1, bool asy = true, DateTime? expireDate = null)
        {
            double res = 0;
            try
            {
                // Adds value as a float to the prefixed string and returns the new number; a
                // missing key starts at 0, so adding 2.5 returns 2.5. A stored value that is not a
                // number makes Redis reply with an error, which surfaces as an exception.
                key = AddSysCustomKey(key);
                var redisClient = GetRedisClient();
                if (asy)
                {
                    res =  await redisClient.StringIncrementAsync(key, value);
                }
                else
                {
                    res = redisClient.StringIncrement(key, value);
                }
                if (expireDate.HasValue)
                {
                    bool keyExpireResult = await redisClient.KeyExpireAsync(key, expireDate.Value.ToUniversalTime());
                }
            }
            catch (Exception ex)
            {
                res = 0;
                throw ex;
            }
            return res;
        }

        public async Task<bool> StringSet<T>(string key, T model, TimeSpan? exiprt = null, bool asy = true)
        {
            bool res = false;
            try
            {
                // Stores model as JSON and overwrites any existing value. A null exiprt sets no
                // expiry and drops any earlier one, while a TimeSpan sets a relative expiry
                // counted from the write, such as 30 seconds.
                key = AddSysCustomKey(key);
                string value = JsonConvert.SerializeObject(model);
                var redisClient = GetRedisClient();
                if (asy)
                {
                    res = await redisClient.StringSetAsync(key, value, exiprt);
                }
                else
                {
                    res = redisClient.StringSet(key, value, exiprt);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return res;
        }

        public async Task<bool> StringSetList<T>(string key, List<T> model, TimeSpan? exiprt = null, bool asy = true)
        {
            bool res = false;
            try
            {
                // Works the same as StringSet but takes a list, producing the JSON array text that
                // StringGetList reads back.
                key = AddSysCustomKey(key);
                string value = JsonConvert.SerializeObject(model);
                var redisClient = GetRedisClient();
                if (asy)
                {
                    res = await redisClient.StringSetAsync(key, value, exiprt);
                }
                else
                {
                    res = redisClient.StringSet(key, value, exiprt);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return res;
        }

        /// <summary>
        /// 向Set中添加对象
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public async Task<bool> SetAddAsync<T>(string key, T model)
        {
            bool result = false;
            try
            {
                // Adds model's JSON text as a set member and returns true only when that text was
                // not already present.
                key = AddSysCustomKey(key);
                string value = JsonConvert.SerializeObject(model);
                var redisClient = GetRedisClient();
                result = await redisClient.SetAddAsync(key, value);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        public async Task<bool> SetAddAsync(string key, string value)
        {
            bool result = false;
            try
            {
                // Adds value as given, without JSON encoding. SetMembersAsync<T> parses every
                // member as JSON, so a plain word added here makes that call throw unless the text
                // is itself valid JSON for T.
                key = AddSysCustomKey(key);
                var redisClient = GetRedisClient();
                result = await redisClient.SetAddAsync(key, value);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 删除Set中决定对象
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public async Task<bool> SetRemoveAsync<T>(string key, T model)
        {
            bool result = false;
            try
            {
                // Removes the member whose text equals model's JSON, so it matches only if
                // serialization now produces exactly the text stored when the member was added.
                key = AddSysCustomKey(key);
                string value = JsonConvert.SerializeObject(model);
                var redisClient = GetRedisClient();
                result = await redisClient.SetRemoveAsync(key, value);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 指定Set的Key中的对象数量
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public async Task<long> SetLengthAsync(string key)
        {
            long result = 0;
            try
            {
                // Returns the member count of the prefixed set, or 0 for a missing key.
                key = AddSysCustomKey(key);
                var redisClient = GetRedisClient();
                result = await redisClient.SetLengthAsync(key);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 判断Set中是否包含某对象
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public async Task<bool> SetContainsAsync<T>(string key, T model)
        {
            bool result = false;
            try
            {
                key = AddSysCustomKey(key);
                var redisClient = GetRedisClient();
                // Membership is tested on the serialized text, so the same text-equality rule as
                // SetRemoveAsync applies.
                string value = JsonConvert.SerializeObject(model);
                result = await redisClient.SetContainsAsync(key, value);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 返回Set中所有对象
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public async Task<List<T>> SetMembersAsync<T>(string key)
        {
            List<T> list = new List<T>();
            try
            {
                key = AddSysCustomKey(key);
                var redisClient = GetRedisClient();
                // Sets are unordered, so the list follows whatever order Redis returns; a missing
                // key yields an empty list.
                RedisValue[] result = await redisClient.SetMembersAsync(key);
                result.ToList().ForEach(m =>
                {
                    string str = m.ToString();
                    // Each member is parsed as JSON for T, and one member that fails to parse
                    // makes the whole call throw.
                    T t = JsonConvert.DeserializeObject<T>(str);
                    list.Add(t);
                });
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return list;
        }

        /// <summary>
        /// 验证是否是json格式
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public bool IsJson(string input)
        {
            // Valid JSON object or array text, as Json.NET reads it.
            try
            {
                // A bare number or string parses to a JValue, not a JContainer, so "5" returns
                // false while "[5]" returns true. Only JsonReaderException is caught; other
                // exceptions propagate.
                return Newtonsoft.Json.Linq.JToken.Parse(input) is Newtonsoft.Json.Linq.JContainer;
            }
            catch (JsonReaderException)
            {
                return false;
            }
        }

        #region 发布订阅功能

        /// <summary>
        /// 发布信息到某一个channel,会被订阅的当前channel的订阅者收到
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public async Task<long> PublishAsync(string channel, string content)
        {
            // Returns the number of subscribers that received the message; the channel name is
            // used without the key prefix.
            ISubscriber sub = GetSubClient();
            return await sub.PublishAsync(channel, content);
        }

        public long Publish(string channel, string content)
        {
            // Blocking form of PublishAsync with the same result.
            ISubscriber sub = GetSubClient();
            return sub.Publish(channel, content);
        }

        /// <summary>
        /// 订阅某一个channel, 并在收到channel信息后
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="handler"></param>
        /// <returns></returns>
        public async Task SubscribeAsync(string channel, Action<string> handler)
        {
            ISubscriber sub = GetSubClient();
            // GetOrAdd reuses the wrapper already stored for this channel and handler, so
            // subscribing twice with the same pair passes the same delegate. The wrapper ignores
            // the channel argument and casts the message to a string for the handler.
            await sub.SubscribeAsync(channel, _subscriptions.GetOrAdd((channel, handler), key => (cnl, message) =>
            {
                handler((string)message);
            }));
        }

        public async Task UnsubscribeAsync(string channel, Action<string> handler)
        {
            // Only a pair earlier given to SubscribeAsync with the same handler instance is found;
            // for any other pair nothing is sent to Redis.
            ISubscriber sub = GetSubClient();
            // The delegate that SubscribeAsync handed over for this channel and handler is the one
            // to remove.
            if (_subscriptions.TryRemove((channel, handler), out var subscribed))
                await sub.UnsubscribeAsync(channel, subscribed);
        }

        #endregion

        #endregion
    }
}
