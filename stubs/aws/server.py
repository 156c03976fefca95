# The AWS emulator stand-in: moto's server plus the actions moto 5.2.1 lacks, added on
# moto's own backends: SimpleDB DeleteAttributes, DomainMetadata and Select, and RDS
# RevokeDBSecurityGroupIngress; and the checks it skips: SimpleDB ListDomains paging and
# PutAttributes conditions, RDS CreateDBSecurityGroup refusing a name in use, and
# AuthorizeDBSecurityGroupIngress taking EC2 groups and refusing a rule the group holds.
# Usage: python3 stubs/aws/server.py PORT
# moto dispatches a Query-API request's Action by name (DomainMetadata -> domain_metadata)
# to a method of the service's response class, so adding methods there is enough.
import base64, re, sys, time, warnings
from types import SimpleNamespace

from moto.core.responses import ActionResult, EmptyResult
from moto.rds.exceptions import RDSClientError
from moto.rds.responses import RDSResponse
from moto.sdb.exceptions import SDBError
from moto.sdb.responses import SimpleDBResponse
from moto.server import main

# ConditionalCheckFailed is not in botocore's SimpleDB model; moto would warn about it.
warnings.filterwarnings("ignore", message=".*does not match an error shape")


class SdbError(SDBError):
    def __init__(self, code, message, status=400):
        super().__init__(code, message)
        self.status = status


def bad_query(why):
    return SdbError("InvalidQueryExpression", f"The specified query expression syntax is not valid: {why}.")


def pairs(item):
    """An item's distinct (name, value) pairs, in order."""
    return list(dict.fromkeys((a["Name"], a["Value"]) for a in item.attributes))


# ---- SimpleDB DeleteAttributes / DomainMetadata ----

def failed_condition(self, item):
    """The error reply when the request's Expected condition does not hold for item, else None."""
    expected = dict(self._get_param("Expected") or {})
    for key in ("Name", "Value", "Exists"):  # also the SimpleDB form Expected.1.Name
        expected.setdefault(key, self.querystring.get(f"Expected.1.{key}", [None])[0])
    try:
        if expected["Name"]:
            check_condition(item, expected)
    except SdbError as e:
        status, headers, body = self.serialized(ActionResult(e))
        headers["status"] = e.status
        return body, headers


def delete_attributes(self):
    domain = self.sdb_backend._get_domain(self._get_param("DomainName"))
    name = self._get_param("ItemName")
    item = domain.items.get(name)
    failed = failed_condition(self, item)
    if failed:
        return failed
    if item is None:
        return EmptyResult()
    doomed = self._get_param("Attributes") or []
    with item.lock:
        item.attributes = [a for a in item.attributes if doomed and not any(
            d["Name"] == a["Name"] and d.get("Value") in (None, a["Value"]) for d in doomed)]
    if not item.attributes:
        domain.items.pop(name, None)
    return EmptyResult()


moto_put_attributes = SimpleDBResponse.put_attributes


def put_attributes(self):
    domain = self.sdb_backend._get_domain(self._get_param("DomainName"))
    return failed_condition(self, domain.items.get(self._get_param("ItemName"))) or moto_put_attributes(self)


def list_domains(self):
    names = list(self.sdb_backend.list_domains())
    start = next_token_start(self)
    count = int(self._get_param("MaxNumberOfDomains") or 100)
    result = {"DomainNames": names[start:start + count]}
    if start + count < len(names):
        result["NextToken"] = next_token(start + count)
    return ActionResult(result)


def next_token_start(self):
    try:
        return int(base64.b64decode(self._get_param("NextToken") or "MA==").decode())
    except ValueError:
        raise SdbError("InvalidNextToken", "The specified next token is not valid.")


def next_token(start):
    return base64.b64encode(str(start).encode()).decode()


def check_condition(item, expected):
    attr, want = expected["Name"], expected["Value"]
    values = [v for n, v in pairs(item) if n == attr] if item else []
    if str(expected["Exists"]).lower() == "false":
        if values:
            raise SdbError("ConditionalCheckFailed", f"Conditional check failed. Attribute ({attr}) value exists.", 409)
    elif not values:
        raise SdbError("AttributeDoesNotExist", f"Attribute ({attr}) does not exist", 404)
    elif want is not None and want not in values:
        raise SdbError("ConditionalCheckFailed", f"Conditional check failed. Attribute ({attr}) value is ({values[0]}) but was expected ({want})", 409)


def domain_metadata(self):
    domain = self.sdb_backend._get_domain(self._get_param("DomainName"))
    items = {n: pairs(i) for n, i in domain.items.items() if i.attributes}
    all_pairs = [p for ps in items.values() for p in ps]
    names = {n for n, _ in all_pairs}
    size = lambda texts: sum(len(t.encode()) for t in texts)
    return ActionResult({
        "ItemCount": len(items), "ItemNamesSizeBytes": size(items),
        "AttributeNameCount": len(names), "AttributeNamesSizeBytes": size(names),
        "AttributeValueCount": len(all_pairs), "AttributeValuesSizeBytes": size(v for _, v in all_pairs),
        "Timestamp": int(time.time())})


# ---- SimpleDB Select: regex tokenizer + small recursive descent ----

TOKEN = re.compile(r"\s*(?:(`(?:[^`]|``)*`)|('(?:[^']|'')*'|\"(?:[^\"]|\"\")*\")|(<=|>=|!=|<>|[=<>(),*])|([\w.$-]+))")


class Query:
    def __init__(self, text):
        self.toks, pos, text = [], 0, text.strip()
        while pos < len(text):
            m = TOKEN.match(text, pos)
            if not m:
                raise bad_query(f"unexpected text at {text[pos:pos + 10]!r}")
            q, s, op, word = m.groups()
            self.toks.append(("name", q[1:-1].replace("``", "`")) if q else ("str", s[1:-1].replace(s[0] * 2, s[0]))
                             if s else ("op", op) if op else ("word", word))
            pos = m.end()
        self.i = 0
        self.expect("select")
        self.output = self.parse_output()
        self.expect("from")
        self.domain = self.name()
        self.where = self.parse_or() if self.accept("where") else (lambda at: True)
        self.limit = 100
        if self.accept("limit"):
            limit = self.take(("word",), "a number")
            if not limit.isdigit() or not 0 < int(limit) <= 2500:
                raise bad_query(f"invalid limit {limit!r}")
            self.limit = int(limit)
        if self.i < len(self.toks):
            raise bad_query(f"unexpected {self.toks[self.i][1]!r}")

    def peek(self, word):
        t = self.toks[self.i] if self.i < len(self.toks) else (None, None)
        return t[0] in ("word", "op") and str(t[1]).lower() == word

    def accept(self, word):
        found = self.peek(word)
        self.i += found
        return found

    def expect(self, word):
        if not self.accept(word):
            raise bad_query(f"expected {word!r}")

    def take(self, kinds, what):
        if self.i >= len(self.toks) or self.toks[self.i][0] not in kinds:
            raise bad_query(f"expected {what}")
        self.i += 1
        return self.toks[self.i - 1][1]

    def value(self):
        return self.take(("str",), "a quoted value")

    def name(self):
        return self.take(("name", "word"), "a name")

    def parse_output(self):
        return "*" if self.accept("*") else self.listof(self.name)

    def listof(self, read, separator=","):
        items = [read()]
        while self.accept(separator):
            items.append(read())
        return items

    # A predicate is a function of {attribute name: [values]} -> bool.
    def parse_or(self):
        parts = self.listof(self.parse_and, "or")
        return lambda at: any(p(at) for p in parts)

    def parse_and(self):
        parts = self.listof(self.parse_not, "and")
        return lambda at: all(p(at) for p in parts)

    def parse_not(self):
        if self.accept("not"):
            inner = self.parse_not()
            return lambda at: not inner(at)
        if self.accept("("):
            inner = self.parse_or()
            self.expect(")")
            return inner
        attr = self.name()
        values = lambda at: at.get(attr, [])
        if self.accept("is"):
            negate = self.accept("not")
            self.expect("null")
            return lambda at: bool(values(at)) == negate
        negate = self.accept("not")
        if self.accept("like"):
            pat = re.compile("^" + ".*".join(map(re.escape, self.value().split("%"))) + "$", re.S)
            return lambda at: any(bool(pat.match(v)) != negate for v in values(at))
        if negate:
            raise bad_query("expected 'like' after 'not'")
        op, val = self.take(("op",), "an operator"), self.value()
        test = {"=": str.__eq__, "!=": str.__ne__, "<>": str.__ne__, "<": str.__lt__,
                "<=": str.__le__, ">": str.__gt__, ">=": str.__ge__}.get(op)
        if test is None:
            raise bad_query(f"unexpected {op!r}")
        return lambda at: any(test(v, val) for v in values(at))


def select(self):
    q = Query(self._get_param("SelectExpression") or "")
    domain = self.sdb_backend._get_domain(q.domain)
    rows = []
    for name, item in list(domain.items.items()):
        attrs = {}
        for n, v in pairs(item):
            attrs.setdefault(n, []).append(v)
        if attrs and q.where(attrs):
            rows.append((name, attrs))
    start = next_token_start(self)
    items = []
    for name, attrs in rows[start:start + q.limit]:
        keep = attrs if q.output == "*" else {n: attrs[n] for n in q.output if n in attrs}
        if keep:
            items.append({"Name": name, "Attributes": [{"Name": n, "Value": v} for n, vs in keep.items() for v in vs]})
    result = {"Items": items}
    if start + q.limit < len(rows):
        result["NextToken"] = next_token(start + q.limit)
    return ActionResult(result)


# ---- RDS: CreateDBSecurityGroup once a name, AuthorizeDBSecurityGroupIngress for EC2 groups too and once a rule, and its reverse ----

moto_create_group = RDSResponse.create_db_security_group
moto_authorize = RDSResponse.authorize_db_security_group_ingress


def create_db_security_group(self):
    name = self.params.get("DBSecurityGroupName")
    if name in self.backend.security_groups:
        raise RDSClientError("DBSecurityGroupAlreadyExists", f"A DB security group named {name} already exists.")
    return moto_create_group(self)


def authorize_db_security_group_ingress(self):
    p = self.params
    group = self.backend.describe_security_groups(p.get("DBSecurityGroupName"))[0]
    if find_rule(self, group):
        raise RDSClientError("AuthorizationAlreadyExists", "The specified CIDRIP or EC2 security group is already authorized for the specified DB security group.")
    if p.get("CIDRIP") or not (p.get("EC2SecurityGroupName") or p.get("EC2SecurityGroupId")):
        return moto_authorize(self)
    group.authorize_security_group(SimpleNamespace(
        name=p.get("EC2SecurityGroupName") or "", id=p.get("EC2SecurityGroupId") or "",
        owner_id=p.get("EC2SecurityGroupOwnerId") or self.current_account))
    return ActionResult({"DBSecurityGroup": group})


def find_rule(self, group):
    """The group's rule that the request names: its CIDR, or the first EC2 group that fits; None when it has none."""
    p = self.params
    cidr, sg_name, sg_id, owner = (p.get(k) for k in ("CIDRIP", "EC2SecurityGroupName", "EC2SecurityGroupId", "EC2SecurityGroupOwnerId"))
    if cidr and cidr in group._ip_ranges:
        return cidr
    found = [sg for sg in group._ec2_security_groups if not cidr and (sg_name or sg_id)
             and (not sg_name or sg.name == sg_name) and (not sg_id or sg.id == sg_id)
             and (not owner or sg.owner_id == owner)]
    return found[0] if found else None


def revoke_db_security_group_ingress(self):
    group = self.backend.describe_security_groups(self.params.get("DBSecurityGroupName"))[0]
    rule = find_rule(self, group)
    if rule is None:
        raise RDSClientError("AuthorizationNotFound", "Specified CIDRIP or EC2 security group is not authorized for the specified DB security group.")
    (group._ip_ranges if isinstance(rule, str) else group._ec2_security_groups).remove(rule)
    return ActionResult({"DBSecurityGroup": group})


SimpleDBResponse.delete_attributes = delete_attributes
SimpleDBResponse.put_attributes = put_attributes
SimpleDBResponse.list_domains = list_domains
SimpleDBResponse.domain_metadata = domain_metadata
SimpleDBResponse.select = select
RDSResponse.create_db_security_group = create_db_security_group
RDSResponse.authorize_db_security_group_ingress = authorize_db_security_group_ingress
RDSResponse.revoke_db_security_group_ingress = revoke_db_security_group_ingress

if __name__ == "__main__":
    main(["-H", "127.0.0.1", "-p", sys.argv[1] if len(sys.argv) > 1 else "5000"])
