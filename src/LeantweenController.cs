/*
 * Keeps a lazily created singleton registry of LeanTween descriptors and sequences, each stored
 * under a locally generated integer id with an optional completion callback. Run stores the item
 * and then, through Destroy, hooks the item's completion so that it cancels the tween, drops the
 * entry and fires the callback. ForceDestroy does the same cleanup on demand. Descriptors and
 * sequences draw ids from one counter and share one callback table, so their ids do not collide.
 */
using System;
using System.Collections.Generic;

public class LeantweenController
{
    private static LeantweenController _api;
    public static LeantweenController Api
    {
        get
        {
            if (_api == null)
            {
                _api = new LeantweenController();
            }

            return _api;
        }
    }
    
    private Dictionary<int, LTDescr> _lt;
    
    private Dictionary<int, LTDescr> lts
    {
        get
        {
            if (_lt == null)
            {
                _lt = new Dictionary<int, LTDescr>();
            }
            return _lt;
        }
    }
    
    private Dictionary<int, LTSeq> _ltseq;
    private int currentId;
    
    private Dictionary<int, LTSeq> ltseqs
    {
        get
        {
            if (_ltseq == null)
            {
                _ltseq = new Dictionary<int, LTSeq>();
            }
            return _ltseq;
        }
    }
    
    private Dictionary<int, Action> _callBacks;

    private Dictionary<int, Action> callBacks
    {
        get
        {
            if (_callBacks == null)
            {
                _callBacks = new Dictionary<int, Action>();
            }
            return _callBacks;
        }
    }
    
    /// <summary>
    /// Gives the caller no id, so a descriptor run here can only finish through its own completion.
    /// </summary>
    public void Run(LTDescr lt, Action onCompleteAction = null)
    {
        int id = GenerateId();
        if (onCompleteAction != null)
        {
            callBacks.Add(id, onCompleteAction);
        }
        lts.Add(id, lt);
        Destroy(id, lt);
    }

    public int Run(LTSeq lt, Action onCompleteAction = null)
    {
        int id = GenerateId();
        if (onCompleteAction != null)
        {
            callBacks.Add(id, onCompleteAction);
        }
        ltseqs.Add(id, lt);
        Destroy(id, lt);
        return id;

    }

    /// <summary>
    /// The tween is cancelled only when the id is stored as a descriptor and LeanTween still knows
    /// it; for a sequence the entry is just dropped. An unknown id does nothing, and a callback
    /// fires once and is then removed.
    /// </summary>
    public void ForceDestroy(int id)
    {
        if (lts.ContainsKey(id) && LeanTween.descr(lts[id].id) != null)
        {
            LeanTween.cancel(lts[id].id);
        }
        
        lts.Remove(id);
        ltseqs.Remove(id);
        if (callBacks.ContainsKey(id))
        {
            callBacks[id].Invoke();
            callBacks.Remove(id);
        }
    }
    
    private void Destroy(int id, LTDescr lt)
    {
        lt.setOnComplete(() =>
        {
            LeanTween.cancel(lt.id);
            lts.Remove(id);
            if (callBacks.ContainsKey(id))
            {
                callBacks[id].Invoke();
                callBacks.Remove(id);
            }
        });
    }
    
    /// <summary>
    /// The completion hook sits on the sequence's tween, but the cancel uses the sequence's own id.
    /// </summary>
    private void Destroy(int id, LTSeq lt)
    {
        lt.tween.setOnComplete(() =>
        {
            LeanTween.cancel(lt.id);
            ltseqs.Remove(id);
            if (callBacks.ContainsKey(id))
            {
                callBacks[id].Invoke();
                callBacks.Remove(id);
            }
        });
    }
    
    /// <summary>
    /// The first id is the number of entries already stored: with both tables empty it is 0, and
    /// while that entry is still stored the next call returns 1. After that, each call adds one.
    /// </summary>
    private int GenerateId()
    {
        if (currentId == 0)
        {
            currentId = lts.Count + ltseqs.Count;
        }
        else
        {
            currentId = currentId + 1;
        }

        return currentId;
    }
}
