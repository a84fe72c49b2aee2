#!/usr/bin/env bash
# Starts the host with start.sh, calls every address over HTTP, stops the host again.
# Exits non-zero on any failure; the last line reads "N passed, M failed".
set -uo pipefail
cd "$(dirname "$0")/.."
mkdir -p run
log=run/host_check.log
./start.sh >"$log" 2>&1 &
host=$!
for _ in $(seq 1 300); do
    grep -q '^running;' "$log" && break
    kill -0 $host 2>/dev/null || break
    sleep 2
done

pass=0; fail=0
check() { # name, HTTP status, text expected in the body, curl arguments...
    local name=$1 code=$2 want=$3 out; shift 3
    out=$(curl -s -m 120 -w '\n%{http_code}' "$@")
    if [ "${out##*$'\n'}" = "$code" ] && grep -qF -- "$want" <<<"$out"; then
        pass=$((pass + 1)); echo "ok    $name"
    else
        fail=$((fail + 1)); echo "FAIL  $name: $(head -c 400 <<<"$out")"
    fi
}
soap() { # name, HTTP status, expected text, url, SOAP action, body of the SOAP 1.1 envelope
    check "$1" "$2" "$3" -H 'Content-Type: text/xml; charset=utf-8' -H "SOAPAction: \"$5\"" \
        -d "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body>$6</s:Body></s:Envelope>" "$4"
}

ars=http://127.0.0.1:8080
t=http://tempuri.org/
dc='xmlns:a="http://schemas.datacontract.org/2004/07/ARSWebService"'
soap "Service1 GetData(5)" 200 "<GetDataResult>You entered: 5</GetDataResult>" \
    $ars/Service1.svc ${t}IService1/GetData "<GetData xmlns=\"$t\"><value>5</value></GetData>"
soap "Service1 GetDataUsingDataContract" 200 ":StringValue>Hello Suffix</" \
    $ars/Service1.svc ${t}IService1/GetDataUsingDataContract \
    "<GetDataUsingDataContract xmlns=\"$t\"><composite $dc><a:BoolValue>true</a:BoolValue><a:StringValue>Hello </a:StringValue></composite></GetDataUsingDataContract>"
soap "Service1 GetDataUsingDataContract(null) fault" 500 "<s:Fault>" \
    $ars/Service1.svc ${t}IService1/GetDataUsingDataContract "<GetDataUsingDataContract xmlns=\"$t\"/>"
soap "convenience queryDeptInfos" 200 "&lt;ResultCode&gt;" \
    $ars/ArsService_dortavik/convenience.svc ${t}Iconvenience/queryDeptInfos \
    "<queryDeptInfos xmlns=\"$t\"><InValue>&lt;Request&gt;&lt;HospitalMark&gt;H001&lt;/HospitalMark&gt;&lt;/Request&gt;</InValue></queryDeptInfos>"
soap "SelriNexService Login (platform stand-in)" 200 "<LoginResult>" \
    http://127.0.0.1:8081/SelriNexService/SelriNexService.svc ${t}ISelriNexService/Login "<Login xmlns=\"$t\"/>"
for svc in $ars/Service1.svc $ars/ArsServices.svc $ars/ArsService2.svc $ars/ArsService_dortavik/IARSforHuLianHuTong.svc \
    $ars/ArsService_dortavik/InterconnectionForArs.svc $ars/ArsService_dortavik/convenience.svc \
    http://127.0.0.1:8081/SelriNexService/SelriNexService.svc; do
    check "${svc#http://}?wsdl" 200 "<wsdl:definitions" "$svc?wsdl"
done
# every call gets its own service instance: a cancel names no operator of an earlier, unrelated booking request
sql() { PGPASSWORD=massun psql -h 127.0.0.1 -U massun -d massun -qAt -v ON_ERROR_STOP=1 -c "$1"; }
reg=$(sql "INSERT INTO MASSUN.HOSPITAL VALUES ('HCHK', 'HCHK', '') ON CONFLICT DO NOTHING;
    INSERT INTO MASSUN.DEPARTMENT (DEPT_ID, HOSPITAL_ID, DEPT_CODE, DEPT_NAME) VALUES ('DCHK', 'HCHK', 'DCHK', '内科') ON CONFLICT DO NOTHING;
    INSERT INTO MASSUN.SYS_USER (USER_SYS_ID, HOSPITAL_ID, DEPT_ID, USER_CODE, USER_NAME) VALUES ('UCHK', 'HCHK', 'DCHK', 'UCHK', '张医生') ON CONFLICT DO NOTHING;
    INSERT INTO MASSUN.REGISTER_CYCLE VALUES (1, '上午', '08:00', '12:00') ON CONFLICT DO NOTHING;
    WITH W AS (INSERT INTO MASSUN.WATCH_SCHEDULE (DEPT_ID, USER_SYS_ID, WORK_DATE, CYCLE_ID, APPOINTMENT_LIMITS) VALUES ('DCHK', 'UCHK', CURRENT_DATE + 1, 1, 1) RETURNING WATCH_SCHEDULE_ID),
    T AS (INSERT INTO MASSUN.TIME_DIAN (WATCH_SCHEDULE_ID, TIME_DIAN) SELECT WATCH_SCHEDULE_ID, '08:00' FROM W RETURNING AUTO_ID)
    INSERT INTO MASSUN.REGISTER (HOSPITAL_ID, DEPT_ID, DOC_ID, TIME_DIAN_ID, REGISTER_TIME2) SELECT 'HCHK', 'DCHK', 'UCHK', AUTO_ID, CURRENT_DATE + 1 + TIME '08:00' FROM T RETURNING REGISTER_ID")
soap "ArsServices AddAppointmentInfo by an unknown operator" 200 "获取工作人员系统账号信息模型失败" $ars/ArsServices.svc ${t}IArsServices/AddAppointmentInfo \
    "<AddAppointmentInfo xmlns=\"$t\"><InValue>&lt;data&gt;&lt;Type&gt;2&lt;/Type&gt;&lt;OutPatCode&gt;1&lt;/OutPatCode&gt;&lt;DocId&gt;OPCHK&lt;/DocId&gt;&lt;/data&gt;</InValue></AddAppointmentInfo>"
soap "ArsServices CancelOrder" 200 "&lt;FlagSuc&gt;1&lt;" $ars/ArsServices.svc ${t}IArsServices/CancelOrder \
    "<CancelOrder xmlns=\"$t\"><InValue>&lt;data&gt;&lt;RegisterId&gt;$reg&lt;/RegisterId&gt;&lt;/data&gt;</InValue></CancelOrder>"
if [ "$(sql "SELECT ORDER_STATE || '|' || CANCEL_OPERATOR FROM MASSUN.REGISTER WHERE REGISTER_ID = $reg")" = "2|" ]; then
    pass=$((pass + 1)); echo "ok    the cancel names no earlier operator"
else
    fail=$((fail + 1)); echo "FAIL  the cancel names an earlier operator: $(sql "SELECT CANCEL_OPERATOR FROM MASSUN.REGISTER WHERE REGISTER_ID = $reg")"
fi
check "SelriNexService WSDL declares GetAppointmentOwer" 200 'GetAppointmentOwer' "http://127.0.0.1:8081/SelriNexService/SelriNexService.svc?wsdl"
check "Handler1.ashx empty POST" 200 "无传入参数" -X POST -d '' $ars/ServiceForWisdomHealth/Handler1.ashx
check "ServiceForWisdomHealth.aspx" 200 'id="form1"' $ars/ServiceForWisdomHealth/ServiceForWisdomHealth.aspx
check "ServiceForWisdomHealth.aspx/getInfo" 200 '{"d":' -H 'Content-Type: application/json; charset=utf-8' \
    -d '{"inValue":"<interface><funcode>999</funcode></interface>"}' $ars/ServiceForWisdomHealth/ServiceForWisdomHealth.aspx/getInfo

./start.sh stop >/dev/null
wait $host 2>/dev/null
[ $fail = 0 ] || { echo "host log: $log; application logs in run/"; tail -20 "$log"; }
echo "$pass passed, $fail failed"
[ $fail = 0 ]
